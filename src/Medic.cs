/*
 * Heals or repairs other units. Each frame the Targeter uses a filter for targets whose HealType
 * matches and that need healing, ranked by their health Percent. Every HealPeriod seconds, while
 * the agent is idle, the medic calls Health.Heal with HealAmount. It shows a beam with swirl
 * effects while the target needs healing and the agent is aiming, and registers as a worker on the
 * target's Health, which drives that target's emitter and heal effects.
 */
using UnityEngine;

[RequireComponent(typeof(Targeter))]
[RequireComponent(typeof(Unit))]
[RequireComponent(typeof(Beamer))]
public class Medic : MonoBehaviour
{
	public Health.HealType HealType;
	public float HealPeriod;
	public int HealAmount;
	public GameObject beamPrefab;
	public GameObject swirlfxPrefab;

	[Header("Targeter")]
	public float acquireRange;
	public float loseRange;
	public string requireTag;

	[AutoGet]
	Health health;

	[AutoGet]
	AgentController agent;

	[AutoGet]
	Unit unit;

	[AutoGet]
	Beamer beamer;

	[AutoGet]
	Targeter targeter;

	float heal_cooldown;

	Unit healTarget;

	Targeter.TargetFilter filter;
	Targeter.TargetPriority priority;

	bool ReadyToHeal
	{
		get
		{
			// A HealPeriod of zero or less disables healing, and moving or busy agents wait.
			if (HealPeriod <= 0 || heal_cooldown > 0)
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

	public bool TargetNeedsHealing
	{
		get
		{
			return targeter.Target && targeter.Target.health.NeedsHealing;
		}
	}

	private void OnEnable()
	{
		// Set our beamer prefab if needed
		beamer.Prefab = beamPrefab;
		beamer.TargetFXPrefab = swirlfxPrefab;
	}

	private void OnDisable()
	{
		SetHealTarget(null);
	}

	// Start is called before the first frame update
	void Start()
	{
		filter = new Targeter.TargetFilter(TargetFilter);
		priority = new Targeter.TargetPriority(TargetPriority);
	}

	// Update is called once per frame
	void Update()
	{
		// Exit early if we can't work
		if (!health.CanWork)
		{
			beamer.enabled = false;
			SetHealTarget(null);
			return;
		}

		// Timers
		heal_cooldown -= Time.deltaTime;

		// Targeting
		targeter.UpdateTarget(acquireRange, loseRange, requireTag, filter, priority, false);
		if (targeter.Target)
		{
			if (targeter.TargetChanged)
			{
				// Switching targets restarts the full cooldown before the first heal.
				heal_cooldown = HealPeriod;
			}

			if (ReadyToHeal && TargetNeedsHealing)
			{
				Heal(targeter.Target);
			}
		}

		// Beam FX is wanted whenever we have someone to heal (assuming we aren't moving)
		bool draw_beam = TargetNeedsHealing && (!agent || agent.Aiming);
		beamer.enabled = draw_beam;
		beamer.Target = targeter.Target;

		// Need to make sure we are registered as a worker
		SetHealTarget(draw_beam ? targeter.Target : null);
	}

	void Heal(Unit target)
	{
		target.health.Heal(HealAmount);

		heal_cooldown = HealPeriod;
	}

	public bool TargetFilter(Unit target)
	{
		// Matching HealType keeps Heal medics on units and Repair medics on structures.
		// NeedsHealing also accepts scuttle-marked objects, which Heal then damages.
		return target.health && !target.health.IsDead && HealType == target.health.healType && target.health.NeedsHealing;
	}

	public float TargetPriority(Unit target)
	{
		// The priority is the target's health fraction, for example 0.3 for 3 of 10.
		return target.health.Percent;
	}

	void SetHealTarget(Unit target)
	{
		// The method acts only when the target changes, so per-frame calls do not register the
		// medic twice.
		if (healTarget != target)
		{
			if (healTarget)
			{
				healTarget.health.RemoveWorker(unit);
			}
			if (target)
			{
				target.health.AddWorker(unit);
			}
			healTarget = target;
		}
	}
}
