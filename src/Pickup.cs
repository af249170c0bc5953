/*
 * Waits until a living Player-tagged unit is within pickupRange, then slides toward where that
 * unit was over ANIM_TIME seconds, awards amount of resourceType to the player, hides hideModel
 * and destroys itself five seconds later. triggered and finished split Update into three stages:
 * searching, animating and done.
 */
using UnityEngine;

[RequireComponent(typeof(AutoGet))]
[RequireComponent(typeof(Targeter))]
public class Pickup : MonoBehaviour {

	public Resource.Type 	resourceType;
	public int 				amount;
	public float			pickupRange;
	public GameObject		hideModel;

	[AutoGet]
	private Targeter	targeter;

	private bool triggered;
	private bool finished;

	// Anim from start to target
	private Vector3 start_pos;
	private Vector3 target_pos;
	private const float ANIM_TIME = 0.1f;
	private float 		anim_time;

	private Targeter.TargetFilter 	filter;

	// Use this for initialization
	void Start () {
		// Caching the method group avoids a new delegate every frame.
		filter = TargetFilter;
	}

	// Update is called once per frame
	void Update () {
		
		if ( !triggered ) {
			targeter.UpdateTarget(pickupRange, pickupRange, "Player", filter, null, false);
			if ( targeter.Target ) {
				triggered = true;
				target_pos = targeter.Target.transform.position;
				start_pos = transform.position;
			}

		} else if ( !finished ) {

			anim_time += Time.deltaTime;
			// With ANIM_TIME 0.1, at anim_time 0.05 the pickup sits halfway between start_pos and
			// target_pos.
			if ( anim_time < ANIM_TIME ) {

				// Simple tween to player
				transform.position = Vector3.Lerp( start_pos, target_pos, anim_time / ANIM_TIME);

				// Stop harvest particles
				ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
				if ( ps ) {
					ps.Stop(true);
				}

			} else {
				// Award Resources
				finished = true;
				PlayerController.Instance.HarvestResource(resourceType, amount);
				hideModel.SetActive(false);
				Destroy(gameObject, 5f);
			}
		} 
	}

	public bool TargetFilter( Unit target ) {
		// Targets without a Health component are rejected.
		return target.health && !target.health.IsDead;
	}
}
