/*
 * Spawns a meteor as a child at landing_speed × landing_time = 20 × 4 = 80 units up and drops it
 * at 20 units per second. When it reaches y ≤ 0, about four seconds later, the bomb detonates and
 * this object is destroyed.
 */
using UnityEngine;

public class MeteorLander : MonoBehaviour
{
	public GameObject meteorPrefab;

	// Not yet a setting, allows us to calculate leading spot if we want
	float landing_speed = 20.0f;
	float landing_time = 4.0f;
	GameObject meteor = null;

	[AutoGet]
	AOEBomb bomb;

	private void Start()
	{
		if (meteorPrefab)
		{
			float height = landing_speed * landing_time;
			meteor = Instantiate(meteorPrefab, transform.position + new Vector3(0, height, 0), Quaternion.identity, transform);
		}
	}

	private void OnDestroy()
	{
		CleanupMeteor();
	}

	private void Update()
	{
		// Without a meteorPrefab nothing falls, so this component never detonates the bomb.
		if (meteor)
		{
			meteor.transform.position -= Vector3.up * landing_speed * Time.deltaTime;
			if (meteor.transform.position.y <= 0.0f)
			{
				bomb.Detonate();
				Destroy(this.gameObject);
			}
		}
	}

	void CleanupMeteor()
	{
		if (meteor)
		{
			Destroy(meteor);
			meteor = null;
		}
	}
}
