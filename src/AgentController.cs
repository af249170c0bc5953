/*
 * Controls one player unit: it steers its grid navigation agent, runs one of four work modes with
 * a timed swap between them, and handles hunkering down and evacuation. Each frame, Update reads
 * the derived state properties, such as CanMove, ModeSwapping, Busy and HasArrived. It pushes them
 * into the agent, the marker and swap effects, the facing and the animator. Start runs once per
 * instance: it spawns the helper effect objects, applies upgrade multipliers and then calls
 * UpdateMode. Enabled instances are kept in a static list and registered with the player
 * controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class AgentController : MonoBehaviour {

	public enum Mode {
		Defender,
		Medic,
		Engineer,
		Harvester
	}

	/// <summary>
	/// Filled in OnEnable and emptied in OnDisable, so it holds only enabled controllers.
	/// </summary>
	public static List<AgentController> instances = new List<AgentController>();

	[SerializeField] private Mode mode;

	/// <summary>
	/// Differs from mode only while a swap is pending, and ModeSwapping is defined as exactly that
	/// difference.
	/// </summary>
	private Mode nextMode;
	[AutoGet] private HexGridAgent agent;
	[AutoGet] private Animator animator;
	[AutoGet] private Combat combat;
	[AutoGet] private Health health;
	[AutoGet] private Harvester harvester;
	[AutoGet] private ModeSkin skin;
	[AutoGet] private Unit unit;
	[AutoGet] private Targeter targeter;
	[AutoGet] private Beamer beamer;
	[AutoGet] private Rigidbody rb;
	/// <summary>
	/// Both fields hold Medic components and are told apart in Awake by their HealType.
	/// </summary>
	private Medic medic;
	private Medic repair;

	public GameObject moveMarkerPrefab;
	public GameObject moveLineFXPrefab;
	public GameObject swapModeFXPrefab;
	public GameObject swapModeGaugePrefab;
	public GameObject hunkerFXPrefab;
	public GameObject deployFXPrefab;
	public GameObject launchFXPrefab;
	public GameObject flashLight;
	/// <summary>
	/// Seconds left in the pending swap, counted down from swapModeTime in Update.
	/// </summary>
	private float swap_mode_progress;
	public float rotationSpeed = 25.0f;
	public float swapModeTime = 3.0f;
	public float approachDist = 3.0f; 
	private GameObject moveMarker;
	private GameObject moveMarkerLine;
	private GameObject swapModeFX;
	private GameObject hunkerFX;
	private UnitGauge swapGauge;
	private bool evacuating;
	private bool hunkerDown;
	private float idleBlend;

	public Unit Unit {
		get { return unit; }
	}

	public Mode CurrentMode {
		get {
			return mode;
		}
		// Setting both fields ends any pending swap, so UpdateMode can enable the component that
		// matches the new mode.
		set {
			mode = value;
			nextMode = value;
			UpdateMode();
		}
	}

	public Health Health {
		get { return health; }
	}

	public Combat Combat {
		get { return combat; }
	}

	public bool Moving {
		get {
			return agent && agent.Moving;
		}
	}

	/// <summary>
	/// Update stores the negation in agent.isStopped each frame, so any of these conditions freezes
	/// the agent without dropping its path.
	/// </summary>
	public bool CanMove {
		get {
			if (ActiveMove && targeter.Target) {
				return false;
			}
			if (Busy) {
				return false;
			}
			if (ModeSwapping) {
				return false;
			}
			if (HunkerDown) {
				return false;
			}
			return true;
		}
	}

	public bool DisallowMoveOrder {
		get {
			return HunkerDown;
		}
	}

	/// <summary>
	/// Arrival needs a finished path query on the navmesh, and then either a reached follow
	/// approach or being within stopping distance with no path left or a velocity of about zero.
	/// </summary>
	public bool HasArrived {
		get {
			if (!agent.pathPending && agent.isOnNavMesh) {
				if (targeter.FollowTarget && targeter.FollowApproachReached) {
					return true;
				}
				if (agent.remainingDistance <= agent.stoppingDistance) {
					if (!agent.hasPath || Mathf.Approximately(agent.velocity.sqrMagnitude, 0f)) {
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Each of the four Aim*Ready properties below adds a mode check to this test, so at most one
	/// of them is true at a time.
	/// </summary>
	private bool AttackReady {
		get {
			return targeter.Target && !Moving && !Busy;
		}
	}

	public bool AimAttackReady {
		get {
			return mode == Mode.Defender && AttackReady;
		}
	}

	public bool AimHealReady {
		get {
			return mode == Mode.Medic && AttackReady;
		}
	}

	public bool AimRepairReady {
		get {
			return mode == Mode.Engineer && AttackReady;
		}
	}

	public bool AimHarvestReady {
		get {
			return mode == Mode.Harvester && AttackReady;
		}
	}

	public Targeter Targeter {
		get {
			return targeter;
		}
	}

	public ModeSkin Skin {
		get {
			return skin;
		}
	}

	public bool Selected {
		get {
			return PlayerController.Instance.IsSelected(this);
		}
	}

	public bool ModeSwapping {
		get {
			return mode != nextMode;
		}
	}

	public bool Busy {
		get {
			return animator.GetCurrentAnimatorStateInfo(0).IsTag("busy");
		}
	}

	public bool Aiming {
		get {
			if (Moving) {
				return false;
			}
			return animator.GetCurrentAnimatorStateInfo(0).IsTag("aiming");
		}
	}

	public bool FollowTargetMoved {
		get {
			if (targeter.FollowTarget) {
				// Measures the follow target's distance from the current destination, minus the
				// combined radius. For example, 6 units away with a combined radius of 2 gives 4,
				// which is more than the default approachDist of 3, so Update plans a new path.
				return ((targeter.FollowTarget.transform.position - agent.destination).magnitude - targeter.FollowTarget.CombinedRadius(unit)) > approachDist;
			}
			return false;
		}
	}

	public bool HunkerDown {
		get {
			return hunkerDown;
		}
		set {
			// Acts only on a real change. Entering plays the hunker animation, halves damage
			// taken, makes the body kinematic and zeroes its velocity. Leaving restores full
			// damage and physics.
			if (value != hunkerDown) {
				hunkerDown = value;
				if (hunkerDown) {
					animator.Play("Hunker Down Pre");
				}
				health.DamageTakenMultiplier = hunkerDown ? 0.5f : 1.0f;
				rb.isKinematic = hunkerDown;
				if (hunkerDown) {
					rb.velocity = Vector3.zero;
				}
			}
		}
	}

	public bool IsThreatened {
		get {
			// Defenders never count as threatened, and Update uses this to force IdleBlend to 2.
			if (mode == Mode.Defender) {
				return false;
			}
			return unit.IsUnderAttack;
		}
	}

	public bool ActiveMove {
		get; set;
	}

	private void Awake() {
		// If several components share a HealType, the last one found wins.
		foreach (var c in GetComponents<Medic>()) {
			if (c.HealType == Health.HealType.Heal) {
				medic = c;
			} else if (c.HealType == Health.HealType.Repair) {
				repair = c;
			}
		}
	}

	private void Start() {
		agent.navAllowNearest = true;
		agent.navAvoidWalls = false;

		// Helper objects are spawned under the shared FX root and start inactive. They are not
		// children of this unit, so OnDestroy has to destroy them.
		moveMarker = Instantiate(moveMarkerPrefab, DynamicParent.FX);
		moveMarker.SetActive(false);
		moveMarkerLine = Instantiate(moveLineFXPrefab, DynamicParent.FX);
		moveMarkerLine.SetActive(false);
		swapModeFX = Instantiate(swapModeFXPrefab, DynamicParent.FX);
		swapModeFX.SetActive(false);
		hunkerFX = Instantiate(hunkerFXPrefab, DynamicParent.FX);
		hunkerFX.SetActive(false);
		if (swapModeGaugePrefab) {
			GameObject gauge = Instantiate(
				swapModeGaugePrefab,
				transform.position,
				Quaternion.identity,
				DynamicParent.UI.transform);
			gauge.GetComponent<CopyPosition>().copyFrom = gameObject;
			swapGauge = gauge.GetComponent<UnitGauge>();
			UpdateSwapGauge();
		}

		Effect e = moveMarkerLine.GetComponent<Effect>();
		e.lineStartObject = gameObject;
		e.lineEndObject = moveMarker;
		e.yOffset = 0.05f;

		// one-time upgrades
		if (Game.Instance.HasUpgrade("harvest_rate")) {
			harvester.HarvestAmount *= 2;
		}
		// Within each chain only the highest tier owned applies, and the int cast truncates the
		// result. For example, 10 damage with tier 3 gives (int)17.5, which is 17. Health tiers
		// also refill currentHealth to the new maximum.
		if (Game.Instance.HasUpgrade("defender_damage_4")) {
			combat.AttackDmg *= 2;
		} else if (Game.Instance.HasUpgrade("defender_damage_3")) {
			combat.AttackDmg = (int) (1.75f * combat.AttackDmg);
		} else if (Game.Instance.HasUpgrade("defender_damage_2")) {
			combat.AttackDmg = (int) (1.5f * combat.AttackDmg);
		} else if (Game.Instance.HasUpgrade("defender_damage_1")) {
			combat.AttackDmg = (int) (1.25f * combat.AttackDmg);
		}

		if (Game.Instance.HasUpgrade("health_4")) {
			health.startingHealth *= 2;
			health.currentHealth = health.startingHealth;
		} else if (Game.Instance.HasUpgrade("health_3")) {
			health.startingHealth = (int) (1.75f * health.startingHealth);
			health.currentHealth = health.startingHealth;
		} else if (Game.Instance.HasUpgrade("health_2")) {
			health.startingHealth = (int) (1.5f * health.startingHealth);
			health.currentHealth = health.startingHealth;
		} else if (Game.Instance.HasUpgrade("health_1")) {
			health.startingHealth = (int) (1.25f * health.startingHealth);
			health.currentHealth = health.startingHealth;
		}

		if (Game.Instance.HasUpgrade("medic_rate")) {
			medic.HealPeriod /= 2;
		}

		if (Game.Instance.HasUpgrade("build_rate")) {
			repair.HealPeriod /= 2;
		}

		// Runs after the upgrades so that the component for the serialized mode gets enabled.
		UpdateMode();

		if (flashLight) {
			flashLight.SetActive(Game.Instance.currentPlanet.boss);
		}
		OnDeploy();
	}

	private void OnEnable() {
		instances.Add(this);
		if (PlayerController.Instance) {
			PlayerController.Instance.Add(this);
		}
	}

	private void OnDisable() {
		instances.Remove(this);
		if (PlayerController.Instance) {
			PlayerController.Instance.Remove(this);
		}
	}

	private void OnDestroy() {
		Destroy(moveMarker);
		Destroy(moveMarkerLine);
		Destroy(swapModeFX);
		Destroy(hunkerFX);
	}

	private void Update() {
		// A dead unit gets no further updates here, so the agent and animator keep their last
		// values.
		if (health.IsDead) {
			return;
		}

		agent.isStopped = !CanMove;

		// Clearing the path every frame while hunkered drops any move order given in the meantime.
		if (DisallowMoveOrder) {
			agent.ResetPath();
		}

		if (ModeSwapping) {
			swap_mode_progress -= Time.deltaTime;
			// Assigning CurrentMode makes mode equal nextMode, which ends the swap. The sound name
			// is the lowercased mode, for example "mode_medic".
			if (swap_mode_progress <= 0) {
				CurrentMode = nextMode;
				skin.SetActiveMuzzle(0);
				Unit.sounds.PlaySound("mode_" + CurrentMode.ToString().ToLower());
			}
			swapModeFX.transform.position = transform.position;
			UpdateSwapGauge();
		}

		swapModeFX.SetActive(ModeSwapping);
		
		if (hunkerDown) {
			hunkerFX.transform.position = transform.position;
		}

		hunkerFX.SetActive(HunkerDown);

		if (targeter.FollowTarget) {
			if (!targeter.FollowApproachReached && targeter.FollowTargetAlive) {
				// A new path is requested only when there is none yet or the target has drifted
				// past approachDist, not every frame.
				if (!agent.hasPath || FollowTargetMoved) {
					Vector3 setpos = targeter.FollowTarget.GetApproachPosition(unit, 0f);
					agent.SetDestination(setpos);
				}
			}
		}

		if (HasArrived) {
			// On arrival at a follow target that carries a Placeable, that placeable is completed.
			ClearDestination();
			if (targeter.FollowTarget) {
				var placeable = targeter.FollowTarget.GetComponent<Placeable>();
				if (placeable) {
					placeable.Complete();
				}
			}
		}

		// The marker and its line stay visible while a path exists, placed on the follow target or
		// else on the plain destination.
		if (agent.hasPath) {
			if (!moveMarker.activeInHierarchy) {
				moveMarker.SetActive(true);
				moveMarkerLine.SetActive(true);
			}
			if (targeter.FollowTarget) {
				moveMarker.transform.position = targeter.FollowTarget.transform.position;
			} else {
				moveMarker.transform.position = agent.destination;
			}
		} else if (moveMarker.activeInHierarchy) {
			moveMarker.SetActive(false);
			moveMarkerLine.SetActive(false);
		}

		if (Moving) {
			TurnToFace(agent.steeringTarget);
		} else if (!ModeSwapping && !Busy && targeter.Target && targeter.Target != gameObject) {
			TurnToFace(targeter.Target.transform.position);
		}

		animator.SetBool("Moving", Moving);
		animator.SetBool("AimAttackReady", AimAttackReady);
		animator.SetBool("AimHealReady", AimHealReady);
		animator.SetBool("AimRepairReady", AimRepairReady);
		animator.SetBool("AimHarvestReady", AimHarvestReady);
		animator.SetBool("ModeSwapping", ModeSwapping);
		animator.SetBool("Busy", Busy);
		animator.SetBool("HunkerDown", HunkerDown);
		animator.SetFloat("AimBlend", AimAttackReady ? 1.0f : 0f);
		// Threat overrides the idle variant picked by ChooseIdle.
		animator.SetFloat("IdleBlend", IsThreatened ? 2f : idleBlend);
	}

	public void ChooseIdle() {
		// Random.value lies in [0, 1], so the second idle variant is chosen about 40% of the time.
		idleBlend = Random.value > 0.6f ? 1f : 0f;
	}

	private void TurnToFace(Vector3 lookTarget) {
		Vector3 lookTargetAdjusted = (lookTarget - transform.position);
		lookTargetAdjusted.y = 0;
		// Height is ignored, and a flat offset under 0.1 units is skipped so LookRotation never
		// gets a near-zero vector. A factor of deltaTime × rotationSpeed, for example 0.016 × 25 =
		// 0.4, closes that share of the remaining angle each frame.
		if (lookTargetAdjusted.sqrMagnitude > 0.01f) {
			Quaternion r = Quaternion.LookRotation(lookTargetAdjusted);
			r = Quaternion.Slerp(transform.rotation, r, Time.deltaTime * rotationSpeed);
			agent.SetRotation(r);
		}
	}

	private bool IsFollowTargetOutOfRange() {
		bool outOfRange = false;
		// Asks whichever component matches the current mode whether the follow target is within
		// its range.
		if (CurrentMode == Mode.Defender && !combat.UnitInRange(targeter.FollowTarget)) {
			outOfRange = true;
		}
		else if (CurrentMode == Mode.Medic && !medic.UnitInRange(targeter.FollowTarget)) {
			outOfRange = true;
		}
		else if (CurrentMode == Mode.Engineer && !repair.UnitInRange(targeter.FollowTarget)) {
			outOfRange = true;
		}
		else if (CurrentMode == Mode.Harvester && !harvester.UnitInRange(targeter.FollowTarget)) {
			outOfRange = true;
		}
		return outOfRange;
	}

	private void UpdateMode() {
		// Everything is switched off and targets are cleared first. During a pending swap the
		// matching component is not re-enabled, so the unit does no work until the swap ends.
		combat.enabled = false;
		medic.enabled = false;
		repair.enabled = false;
		harvester.enabled = false;
		targeter.Target = null;
		beamer.Target = null;

		if (!ModeSwapping) {
			combat.enabled = (mode == Mode.Defender);
			medic.enabled = (mode == Mode.Medic);
			repair.enabled = (mode == Mode.Engineer);
			harvester.enabled = (mode == Mode.Harvester);
		}
		skin.SetMode(mode);
		UpdateSwapGauge();
	}

	public void Evacuate(bool evac, Vector3 pos) {
		// Only a change of the flag does anything. Starting cancels any swap, stops hunkering and
		// heads to pos. Ending stops the unit where it stands.
		if (evacuating != evac) {
			targeter.Unfollow();
			if (evac) {
				CancelSwapMode();
				HunkerDown = false;
				agent.SetDestination(pos);
			} else {
				agent.SetDestination(gameObject.transform.position); // stop moving
			}
			evacuating = evac;
		}
	}

	public void SetDestination(Vector3 pos) {
		// Clearing the flag means a later Evacuate(true) is treated as a change again.
		evacuating = false;
		agent.SetDestination(pos);
	}

	public void SwapMode(Mode next) {
		nextMode = next;
		// Asking for the current mode plays the negative sound and cancels any pending swap, since
		// nextMode becomes mode again. UpdateMode runs in both cases and clears targets.
		if (nextMode != mode) {
			HunkerDown = false;
			swap_mode_progress = swapModeTime;
			unit.sounds.PlaySound("accept");
		}
		else {
			unit.sounds.PlaySound("negative");
		}
		UpdateMode();
	}

	public void CancelSwapMode() {
		if (nextMode != mode) {
			nextMode = mode;
			UpdateMode();
		}
	}

	private void UpdateSwapGauge() {
		if (swapGauge) {
			if (!ModeSwapping) {
				swapGauge.Value = 0;
			}
			else {
				// Reports the fraction elapsed. With swapModeTime 3 and 1.2 seconds left, the
				// gauge shows 0.6.
				swapGauge.Value = 1 - (swap_mode_progress / swapModeTime);
			}
		}
	}

	public void ClearDestination() {
		// ActiveMove is cleared together with the path, which lifts its block in CanMove.
		agent.ResetPath();
		ActiveMove = false;
	}

	public void Warp(Vector3 pos) {
		agent.Warp(pos);
	}

	public void OnDeploy() {
		Instantiate(deployFXPrefab, transform.position, Quaternion.identity, DynamicParent.FX);
	}

	public void OnLaunch() {
		Instantiate(launchFXPrefab, transform.position, Quaternion.identity, DynamicParent.FX);
	}

	public void SetDirectDrive(Vector2 dir) {
		// Direct driving drops any follow target first, so the follow logic in Update does not
		// plan a path over it.
		targeter.Unfollow();
		agent.SetDirectDrive(dir);
	}

	public void ClearDirectDrive() {
		agent.ClearDirectDrive();
	}
}
