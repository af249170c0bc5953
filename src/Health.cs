/*
 * Tracks hit points for units and structures and handles damage, healing or repair, construction,
 * scuttling and death. TakeDamage and Heal change currentHealth and refresh the health and work
 * gauges that Start creates under the UI parent. Reaching zero calls Death, which either plays a
 * random death animation or starts sinking or dissolving before the object is destroyed two
 * seconds later. Repair-type objects go through StartBuild, which sets them to zero health and
 * unbuilt, and become built when healed to full. Workers registered through AddWorker and
 * RemoveWorker drive the sound emitter and heal effects.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class Health : MonoBehaviour
{
	public enum HealType
	{
		Heal = 0,
		Repair = 1
	}

	public int startingHealth = 10;
	public int currentHealth;
	public float sinkSpeed = 2.5f;
	public bool allowDeconstruct = true;
	public bool doDissolve;
	public string[] deathAnims;

	public GameObject healthBarPrefab;
	public float healthBarRadiusOffset;
	public GameObject workCompletionPrefab;
	public float workBarRadiusOffset;

	public bool markForScuttle;
	public HealType healType;
	public bool immune;

	Renderer[] renderers;
	bool isDead;

	/// <summary>
	/// Starts true, so objects count as built until StartBuild is called.
	/// </summary>
	bool isBuilt = true;
	bool isSinking;
	UnitGauge unitGauge;
	UnitGauge workGauge;

	List<Unit> activeWorkers = new List<Unit>();

	[AutoGet]
	FMODUnity.StudioEventEmitter emitter;

	[AutoGet]
	Unit unit;

	[AutoGet]
	UnitSounds unitSounds;

	[AutoGet]
	Animator animator;

	[AutoGet]
	Rigidbody rb;

	// Stuff specific for FX
	public int largeHitThreshold;
	public GameObject healFXPrefab;
	int lastWorkerCount = 0;
	GameObject healFX = null;

	float dissolve;
	MaterialPropertyBlock materialProps;

	public bool IsDead
	{
		get
		{
			return isDead;
		}
	}

	/// <summary>
	/// Awake sets this to true, and SetTargetable changes it. IsTargetable also requires the
	/// component to be enabled, alive and not under construction.
	/// </summary>
	public bool AllowTarget
	{
		get; set;
	}

	public bool IsTargetable
	{
		get
		{
			if (!enabled)
			{
				return false;
			}

			if (!AllowTarget)
			{
				return false;
			}

			if (isDead)
			{
				return false;
			}

			if (UnderConstruction)
			{
				return false;
			}

			return true;
		}
	}

	public bool IsBuilt
	{
		get
		{
			// Only Repair-type objects can count as built, so CanBeDeconstructed is always false
			// for Heal-type units.
			return healType == HealType.Repair && isBuilt;
		}
	}

	// Used to target structures before construction is complete
	public bool UnderConstruction
	{
		get
		{
			return healType == HealType.Repair && !isBuilt;
		}
	}

	public bool MarkForScuttle
	{
		get
		{
			return markForScuttle;
		}

		set
		{
			markForScuttle = value;
		}
	}

	public bool CanBeDeconstructed
	{
		get
		{
			return allowDeconstruct && IsBuilt;
		}
	}

	// Used to find structures that need repairing
	public bool CanWork
	{
		get
		{
			// Heal-type units can work whenever they are enabled and alive. Repair-type objects
			// must also be built and not marked for scuttle.
			return enabled && !isDead && (healType == HealType.Heal || (isBuilt && !markForScuttle));
		}
	}

	public bool NeedsHealing
	{
		get
		{
			// A scuttle-marked object counts as needing healing even at full health, so healers
			// keep targeting it, and Heal then lowers its health.
			return currentHealth < startingHealth || markForScuttle;
		}
	}

	public bool ShowWorkerRequiredIcon
	{
		get
		{
			return !IsDead && !HasActiveWorker && (UnderConstruction || MarkForScuttle);
		}
	}

	public bool HasActiveWorker
	{
		get
		{
			return activeWorkers.Count > 0;
		}
	}

	public float Percent
	{
		get
		{
			// The integer is cast to float before dividing, so 7 of 10 gives 0.7 instead of 0.
			return (float)currentHealth / startingHealth;
		}
	}

	public float DamageTakenMultiplier { get; set; }

	private void Awake()
	{
		DamageTakenMultiplier = 1.0f;
		currentHealth = startingHealth;
		AllowTarget = true;
	}

	void Start()
	{
		if (healthBarPrefab)
		{
			// Make a healthbar
			GameObject healthBar = Instantiate(healthBarPrefab, transform.position, Quaternion.identity, DynamicParent.UI.transform);
			healthBar.GetComponent<CopyPosition>().copyFrom = gameObject;
			unitGauge = healthBar.GetComponent<UnitGauge>();
			unitGauge.UnitRadius = unit.radius;
			unitGauge.UnitRadiusOffset = healthBarRadiusOffset;

			// Update for the current health...
			UpdateHealthGauge();
		}

		if (workCompletionPrefab)
		{
			// Make a work completion bar
			GameObject workBar = Instantiate(workCompletionPrefab, transform.position, Quaternion.identity, DynamicParent.UI.transform);
			workBar.GetComponent<CopyPosition>().copyFrom = gameObject;
			workGauge = workBar.GetComponent<UnitGauge>();
			workGauge.UnitRadius = unit.radius;
			workGauge.UnitRadiusOffset = workBarRadiusOffset;

			// Update for the current health...
			UpdateWorkGauge();
		}

		// Gather renderers (for dissolve FX)
		renderers = GetComponentsInChildren<Renderer>();
		materialProps = new MaterialPropertyBlock();
	}

	void Update()
	{
        if (isSinking)
		{
			if (doDissolve)
			{
				// Dissolve rises 0.5 per second, reaching 1 after two seconds, which matches the
				// destroy delay in StartSinking.
				dissolve = Mathf.Clamp01(dissolve + Time.deltaTime * 0.5f);
				materialProps.SetFloat("_DissolveValue", dissolve);
				foreach (var renderer in renderers)
				{
					renderer.SetPropertyBlock(materialProps);
				}
			}
			else {
				// Without dissolve the object moves down instead, for example 2.5 × 2 s = 5 units
				// before it is destroyed.
				transform.Translate(-Vector3.up * sinkSpeed * Time.deltaTime);
			}
		}

		bool has_worker = HasActiveWorker;
		// Effects only change when the worker count changes; the heal FX follows every frame.
		if (activeWorkers.Count != lastWorkerCount)
		{
			// Play/stop harvest effects
			if (emitter)
			{
				if (has_worker && !emitter.IsPlaying())
				{
					emitter.Play();
				}
				else if (!has_worker && emitter.IsPlaying())
				{
					emitter.Stop();
				}
			}

			// Play/Stop heal FX
			if (healFXPrefab)
			{
				if (has_worker && healFX == null)
				{
					// The effect is parented to the FX root instead of this object, so its
					// position is copied every frame below.
					healFX = Instantiate(healFXPrefab, DynamicParent.FX, false);
				}
				else if (!has_worker && healFX != null)
				{
					Destroy(healFX);
					healFX = null;
				}
			}

			lastWorkerCount = activeWorkers.Count;
		}

		// Move healfx to follow our position
		if (healFX)
		{
			healFX.transform.position = transform.position;
		}
	}

	/// <summary>
	/// The gauges and the heal effect live under other parents, so they must be destroyed here
	/// explicitly.
	/// </summary>
	void OnDestroy()
	{
		if (unitGauge)
		{
			Destroy(unitGauge.gameObject);
			unitGauge = null;
		}
		if (workGauge)
		{
			Destroy(workGauge.gameObject);
			workGauge = null;
		}

		if (healFX)
		{
			Destroy(healFX);
			healFX = null;
		}
	}

	public void TakeDamage(int amount)
	{
		// If we are already dead, just ignore this. It's possible to kill a unit multiple times,
		// but we don't want it to keep playing effects
		if (isDead)
			return;

		// Special case, allow God Mode
		if (immune)
			return;

		if (Game.DebugCheatsEnabled)
		{
			if (Game.Instance.DebugNoDamage)
			{
				return;
			}

			if (Game.Instance.GodMode && gameObject.tag == "Player")
			{
				return;
			}
		}

		// The cast truncates: 5 damage with a multiplier of 0.5 becomes 2. A scaled value of 0
		// changes nothing but still plays the hurt sounds.
		int resultant_damage = (int)(amount * DamageTakenMultiplier);
		currentHealth -= resultant_damage;
		UpdateHealthGauge();

		if (currentHealth <= 0)
		{
			Death();
		}
		else
		{
			unitSounds.PlaySound("hurt");
			// Damage equal to the threshold counts as a small hit.
			if (resultant_damage > largeHitThreshold)
			{
				unitSounds.PlaySound("hit_large");
			}
			else
			{
				unitSounds.PlaySound("hit_small");
			}
		}
	}

	/// <summary>
	/// This will not revive a unit, but it will heal/repair it
	/// </summary>
	/// <param name="amount"></param>
	public void Heal(int amount)
	{
		if (isDead)
			return;

		// Scuttling reverses healing: a heal of 3 removes 6 health, and reaching zero kills the
		// object.
		if (markForScuttle)
		{
			currentHealth -= (amount * 2); // double amount for scuttling
			if (currentHealth <= 0)
			{
				Death();
			}
		}
		else
		{
			// Health is capped at the maximum, so 8 + 5 with a maximum of 10 gives 10. Reaching
			// full while under construction sets isBuilt, which makes UpdateWorkGauge below remove
			// the work bar.
			currentHealth = Mathf.Min(currentHealth + amount, startingHealth);
			if (UnderConstruction && currentHealth >= startingHealth)
			{
				isBuilt = true;
			}
		}
		UpdateHealthGauge();
		UpdateWorkGauge();
	}

	void Death()
	{
		// This is set first so that any further TakeDamage or Heal call returns early.
		isDead = true;
		if (rb)
		{
			rb.isKinematic = true;
			rb.detectCollisions = false;
		}

		unitSounds.PlaySound("die");
		unitSounds.PlaySound("splat");

		// When death animations exist, StartSinking is not called here, so this method does not
		// destroy the object.
		if (deathAnims != null && deathAnims.Length > 0)
		{
			int which = Random.Range(0, deathAnims.Length);
			animator.Play(deathAnims[which]);
		}
		else
		{
			StartSinking();
		}

		if (gameObject.tag == "Enemy")
		{
			// Each enemy death adds a fixed 10 threat.
			SpawnController.Instance.AddThreat(10);
		}
	}

	void StartSinking()
	{
		// Get rid of HexGridAgent script so that their position is locked
		var hexAgent = GetComponent<HexGridAgent>();
		if (hexAgent)
		{
			hexAgent.enabled = false;
		}

		isSinking = true;
		Destroy(gameObject, 2.0f);
	}

	public void StartBuild()
	{
		// Zero health together with isBuilt false makes UnderConstruction true for Repair types,
		// so the health gauge shows 0.
		currentHealth = 0;
		isBuilt = false;
		UpdateHealthGauge();
	}

	void UpdateHealthGauge()
	{
		if (unitGauge)
		{
			if (isDead || UnderConstruction)
			{
				unitGauge.Value = 0;
			}
			else
			{
				unitGauge.Value = (float)currentHealth / startingHealth;
			}
		}
	}

	void UpdateWorkGauge()
	{
		if (workGauge)
		{
			// Once built, the work bar is destroyed and the field set to null, so later calls skip
			// it.
			if (IsBuilt)
			{
				Destroy(workGauge.gameObject);
				workGauge = null;
			}
			else
			{
				workGauge.Value = (float)currentHealth / startingHealth;
			}
		}
	}

	public void AddWorker(Unit worker)
	{
		// SetWorkerTarget and SetHealTarget add a worker only when their target changes, which
		// keeps each worker in the list once.
		activeWorkers.Add(worker);
	}

	public void RemoveWorker(Unit worker)
	{
		activeWorkers.Remove(worker);
	}

	public void SetTargetable(int enable)
	{
		// Zero disables targeting, and any other value enables it.
		AllowTarget = enable != 0;
	}
}
