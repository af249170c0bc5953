/*
 * Runs planet hazards each frame while the player is playing. On poison planets a timer deals
 * POISON_TICK_AMOUNT damage to every agent each POISON_TICK_PERIOD seconds. On meteor planets that
 * aren't boss planets, or when ForceMeteors is set, waves start every 20 to 45 seconds and drop 1
 * to 3 meteors, one per 0.1 to 0.8 second delay, beside random targetable Player units. Timers
 * count down with Time.deltaTime and add their period back, keeping any overshoot.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlanetController : MonoBehaviour {

	private static PlanetController instance;
	public static PlanetController Instance {
		get {
			return instance;
		}
	}

	public GameObject 	meteorPrefab;

	// Tuning ---

	// Poison	
	private const float 	POISON_TICK_PERIOD = 15;

	private const int 		POISON_TICK_AMOUNT = 3;

	// Meteor
	private const float 	METEOR_WAVE_PERIOD_MIN = 20;
	private const float 	METEOR_WAVE_PERIOD_MAX = 45;

	private const int		METEOR_SPAWN_MIN	= 1;
	private const int		METEOR_SPAWN_MAX	= 3;

	private const float 	METEOR_SPAWN_DELAY_MIN = 0.1f;
	private const float 	METEOR_SPAWN_DELAY_MAX = 0.8f;

	// -----

	// Poison 
	private float			poison_tick_time;	// Time remaining till damage

	// Meteors
	private float			meteor_wave_time;
	private float			meteor_spawn_time;
	private int 			meteor_spawn_count;

	/// <summary>
	/// Reused scratch list, cleared after every drop.
	/// </summary>
	private List<Vector3>	positions = new List<Vector3>();

	public bool ForceMeteors { get; set; }

	public float DebugTimeToMeteor {
		get {
			return meteor_wave_time;
		}
	}
	public int DebugSpawnCount {
		get {
			return meteor_spawn_count;
		}
	}

	private void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		poison_tick_time 	= POISON_TICK_PERIOD;
		// The first meteor wave waits the full maximum of 45 seconds.
		meteor_wave_time	= METEOR_WAVE_PERIOD_MAX;
	}

	void OnDestroy() {
		instance = null;
	}

	// Update is called once per frame
	void Update () {
		// No random events outside of playing (Post Game / Between Mission)
		if ( !PlayerController.Instance.Playing ){
			return;
		}

		// Both branch methods are empty; the hazards all live in AlwaysUpdate.
		if ( Game.Instance.currentPlanet.boss ) {
			BossUpdate();
		} else {
			RegularUpdate();			
		}
		AlwaysUpdate();
	}

	private void AlwaysUpdate() {

		SavedGame.Planet planet = Game.Instance.currentPlanet;

		// Poison
		if ( planet.poison ) {
			poison_tick_time -= Time.deltaTime;
			if ( poison_tick_time <= 0 ) {
				// Adding keeps the overshoot: at -0.02 the next tick comes 14.98 seconds later.
				poison_tick_time += POISON_TICK_PERIOD;
				DoPoison();
			}
		}

		// Meteor
		if ( (planet.meteors && !planet.boss) || ForceMeteors ) {

			// Start new meteorwave
			meteor_wave_time -= Time.deltaTime;
			if ( meteor_wave_time <= 0 ) {
				meteor_wave_time += Random.Range(METEOR_WAVE_PERIOD_MIN, METEOR_WAVE_PERIOD_MAX);
				// The integer Range excludes its maximum, so the +1 gives 1 to 3 meteors
				// inclusive.
				meteor_spawn_count = Random.Range(METEOR_SPAWN_MIN, METEOR_SPAWN_MAX + 1);
				meteor_spawn_time = Random.Range(METEOR_SPAWN_DELAY_MIN, METEOR_SPAWN_DELAY_MAX);
			}

			// Drop meteors for the current wabe
			if ( meteor_spawn_count > 0 ) {
				meteor_spawn_time -= Time.deltaTime;
				// At most one meteor drops per frame.
				if ( meteor_spawn_time <= 0 ) {
					meteor_spawn_time += Random.Range(METEOR_SPAWN_DELAY_MIN, METEOR_SPAWN_DELAY_MAX);
					meteor_spawn_count--;
					DoMeteor();
				}
			}
		}
	}

	private void RegularUpdate() {

	}
	
	private void BossUpdate() {

	}

	private void DoPoison() {

		// Damage survivors around the world

		List<AgentController> agents = PlayerController.Instance.Agents;

		// Damage all agents
		for ( int i = 0; i < agents.Count; ++i ) {
			// Every agent in the list is damaged, with no check for dead ones here.
			agents[i].Health.TakeDamage(POISON_TICK_AMOUNT);
		}
	}

	private void DoMeteor() {

		if ( !meteorPrefab ) {
			return;
		}

		// Gather possible positions
		foreach ( Unit unit in Unit.instances ) {
			if ( unit.CompareTag("Player") && unit.health && unit.health.IsTargetable ) {
				positions.Add( unit.transform.position );
			}
		}

		if ( positions.Count > 0 ) {

			// Pick one at random
			int i = Random.Range(0, positions.Count);
			Vector3 p = positions[i];

			// Drop meteor near the pos
			p += Util.RandomOnXZCircle( Random.Range(1,2f) );
			// The point lies 1 to 2 units from the chosen unit on the XZ plane, with height forced
			// to zero.
			p.y = 0;

			Instantiate( meteorPrefab, p, Quaternion.identity, DynamicParent.World );
		}

		// Reset for next drop
		positions.Clear();
	}
}
