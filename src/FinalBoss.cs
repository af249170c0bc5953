/*
 * Spawns a trail of marker objects along a path from the boss to the player's ship, and can make
 * the boss escape when its health runs low. Start builds the markers once. While allowEscape is
 * set, Update compares the health fraction with escapeThreshold and calls Escape, which plays the
 * "Escape" animation and clears the markers. OnEscapeComplete destroys the boss. Disabling or
 * destroying the boss advances the spawn controller's boss phase and removes any remaining
 * markers.
 */
using System.Collections.Generic;
using UnityEngine;

public class FinalBoss : MonoBehaviour
{
	public GameObject markerPrefab;

	[Header("Overridden In Code")]
	public bool allowEscape;
	public float escapeThreshold;

	[AutoGet]
	private Health health;

	[AutoGet]
	private Animator animator;

	[AutoGet]
	private Targeter targeter;

	[AutoGet]
	UnitSounds unitSounds;

	/// <summary>
	/// FindPath refills this Path object in place, and its points are then turned into markers.
	/// </summary>
	Pathfinder.Path ship_path = new Pathfinder.Path();

	List<GameObject> markers = new List<GameObject>();

	private void Update()
	{
		// Percent is current over starting health, so with startingHealth 100, currentHealth 20
		// and a threshold of 0.25, the check 0.2 < 0.25 passes.
		if (allowEscape && health.Percent < escapeThreshold)
		{
			Escape();
		}
	}

    private void Start()
	{
		SetupMarkers();
    }

	private void OnDisable()
	{
		// OnDisable also runs when the object is destroyed, so both OnEscapeComplete and a normal
		// death reach this call; the check skips it if the controller is already gone.
		if (SpawnController.Instance)
		{
			SpawnController.Instance.AdvanceBossPhase();
		}

		ClearMarkers();
	}

    void SetupMarkers()
	{
		var ship = PlayerController.Instance.ship;
		if (!ship)
		{
			Debug.LogWarning("FinalBoss.SetupMarkers Ship was null");
			return;
		}

		// Each point of the resulting path becomes one marker, so these settings decide how many
		// markers appear and where.
		Pathfinder.PathParams args = new Pathfinder.PathParams();
		args.allow_nearest = true;
		args.avoid_walls = true;
		args.min_wall_distance = 2;
		args.skip_simplify = true;

		Pathfinder.Instance.FindPath(ship_path, transform.position, ship.transform.position, args);
		if (ship_path.IsValid)
		{
			foreach (Vector3 pos in ship_path.points)
			{
				AddMarker(pos);
			}
		}
		else
		{
			Debug.LogWarning("FinalBoss.SetupMarkers couldn't find path to ship");
		}
	}

	void AddMarker(Vector3 pos)
	{
		var marker = Instantiate(markerPrefab, pos, Quaternion.identity, DynamicParent.FX);
		markers.Add(marker);
	}

	void ClearMarkers()
	{
		foreach (var marker in markers)
		{
			Destroy(marker);
		}
		// Clearing the list stops a later call (Escape, then OnDisable) from destroying the same
		// markers again.
		markers.Clear();
	}

	void Escape()
	{
		Debug.Log("FinalBoss.Escape");
		animator.Play("Escape");
		ClearMarkers();
	}

	public void OnEscapeComplete()
	{
		Debug.Log("FinalBoss.OnEscapeComplete");
		Destroy(gameObject);
	}

	public void PlayOwlIdle()
	{
		// Why? Because the idle animation plays every time the unit is selected
		if (!targeter.Target)
		{
			unitSounds.PlaySound("idle");
		}
	}
}
