/*
 * Runs a harvesting unit. Each frame the Targeter picks a unit that has a resource. The harvester
 * ticks a cooldown and calls DoWork on the target's resource every HarvestPeriod seconds while its
 * agent is idle. It also points the turret, toggles the beam and keeps itself registered as a
 * worker on at most one resource, through SetWorkerTarget.
 */
using UnityEngine;

[RequireComponent(typeof(AutoGet))]
[RequireComponent(typeof(Beamer))]
[RequireComponent(typeof(Unit))]
[RequireComponent(typeof(Targeter))]
public class Harvester : MonoBehaviour
{
	public float HarvestPeriod;
	public int HarvestAmount;
	public GameObject beamPrefab;

	[Header("Targeter")]
	public float acquireRange;
	public float loseRange;
	public string requireTag;

	[AutoGet]
	Health health;

	[AutoGet]
	AgentController agent;

	[AutoGet]
	Turret turret;

	[AutoGet]
	Unit unit;

	[AutoGet]
	Beamer beamer;

	[AutoGet]
	Targeter targeter;

	float harvest_cooldown;

	Unit workerTarget;

	Targeter.TargetFilter filter;

	bool ReadyToHarvest
	{
		get
		{
			// A HarvestPeriod of zero or less means the harvester never harvests. Moving or busy
			// agents also wait.
			if (HarvestPeriod <= 0 || harvest_cooldown > 0)
			{
				return false;
			}

			if (agent)
			{
				if (agent.Moving || agent.Busy)
				{
					return false;
				}
			}

			return true;
		}
	}

	public bool UnitInRange(Unit candidate)
	{
		return candidate && candidate.GetDistance(unit) <= acquireRange;
	}

	public bool TargetCanBeHarvested
	{
		get
		{
			return targeter.Target && targeter.Target.resource.CurrentSupply > 0;
		}
	}

	private void OnEnable()
	{
		// Set our beamer prefab if needed
		beamer.Prefab = beamPrefab;
		beamer.TargetFXPrefab = null;
	}

	private void OnDisable()
	{
		SetWorkerTarget(null);
	}

	void Start()
    {
        filter = new Targeter.TargetFilter(TargetFilter);
    }

    void Update()
    {
		// Exit early if we can't work
		if (!health.CanWork)
		{
			beamer.enabled = false;
			SetWorkerTarget(null);
			return;
		}

		// Timers
		harvest_cooldown -= Time.deltaTime;

		// Targeting
		targeter.UpdateTarget(acquireRange, loseRange, requireTag, filter, null, false);
		if (targeter.Target)
		{
			if (targeter.TargetChanged)
			{
				// A new target restarts the full cooldown, so with HarvestPeriod 2 the first
				// harvest comes 2 seconds after switching.
				harvest_cooldown = HarvestPeriod;
			}

			if (ReadyToHarvest && TargetCanBeHarvested)
			{
				Harvest(targeter.Target);
			}
		}

		if (turret)
		{
			turret.Target = targeter.Target ? targeter.Target.transform.position : (Vector3?)null;
		}

		// Beam FX is wanted whenever we have someone to harvest (assuming we aren't moving)
		bool draw_beam = TargetCanBeHarvested && (!agent || agent.Aiming);
		beamer.enabled = draw_beam;
		beamer.Target = targeter.Target;

		// Need to make sure we are registered as a worker
		SetWorkerTarget(draw_beam ? targeter.Target : null);
	}

	void Harvest(Unit target)
	{
		target.resource.DoWork(HarvestAmount);

		// Reset cooldown
		harvest_cooldown = HarvestPeriod;
	}

	bool TargetFilter(Unit target)
	{
		// Depleted resources remain valid candidates only while the targeter is following a
		// target.
		return target.resource && (target.resource.CurrentSupply > 0 || targeter.FollowTarget);
	}

	void SetWorkerTarget(Unit target)
	{
		// The method acts only when the target changes, so per-frame calls add no duplicate
		// workers. The old registration is removed before the new one is added.
		if (workerTarget != target)
		{
			if (workerTarget)
			{
				workerTarget.resource.RemoveWorker(unit);
			}
			if (target)
			{
				target.resource.AddWorker(unit);
			}
			workerTarget = target;
		}
	}
}
