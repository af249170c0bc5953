/*
 * Runs a unit's automatic attacks. Each Update, unless Health.CanWork fails, ticks the cooldowns
 * and lets the Targeter keep or replace the target using the acquire and lose ranges, the tag and
 * TargetFilter. When ReadyToAttack holds and the target is in range and sight, it applies beam
 * damage or a full attack with animation, instant damage, line effect and projectile. The same
 * pass aims any Turret and switches any Beamer on only while the firing conditions hold. Animation
 * event methods apply contact damage, swipe effects and delayed projectiles, and AttackedBy lets
 * the unit react when hit.
 */
using UnityEngine;

[RequireComponent (typeof(AutoGet))]
[RequireComponent (typeof(Health))]
[RequireComponent (typeof(Targeter))]
public class Combat : MonoBehaviour
{
    public float AttackRange;
    public float AttackPeriod;
    public float retargetPeriod;
    public int AttackDmg;

    public bool instantDamage = true;

    public GameObject[] muzzles;
    public string[] muzzlesByName;

    [Header("Ranged")]
    public bool isBeam;
    public bool animFired;
    public GameObject beamPrefab;
    public GameObject projectile;
    public float projectileSpeed = 10f;
    public GameObject shootFX;
    public float beamTime;            // how long a beam lasts. within retarget so doesn't deal damage over and over
    public float beamCooldownTime;    // how long to stay quiet if nobody new comes by

    [Header("Melee")]
    public GameObject meleeFX;
    public string[] meleeFXSpawnBone;   // left then right

    [Header("Targeter")]
    public float acquireRange;
    public float loseRange;
    public string requireTag;

    public bool autoLockTargets {get; set;}

    [AutoGet] private Health health; // note, can use this as a 'hacked' indicator
    [AutoGet] private AgentController agent;
    [AutoGet] private Animator animator;
    [AutoGet] private Turret turret;

    // for targeter
    [AutoGet] private Unit unit;

    [AutoGet] private Beamer beamer;

    // for custom fire points
    private int current_muzzle;

    private float attack_cooldown;    // basic attack cooldown
    private float retarget_cooldown;  // cooldown before attacking new target
    private float beam_cooldown;      // cooldown to turn off beam if no new targets in a while
    private float beam_time;

    [AutoGet] private Targeter targeter;

    /// <summary>
    /// An attack needs no pending retarget or attack cooldown, a positive AttackPeriod, no beam
    /// cooldown for beam units, and an aiming agent when one exists; an AttackPeriod of 0 or below
    /// disables attacks.
    /// </summary>
    public bool ReadyToAttack
    {
        get
        {
            if (RetargetCooldown)
                return false;
            if (AttackPeriod <= 0f)
                return false;
            if (attack_cooldown > 0f)
                return false;
            if (isBeam && BeamCooldown)
                return false;
            if (agent && !agent.Aiming)
                return false;

            return true;
        }
    }

    public bool RetargetCooldown
    {
        get { return retarget_cooldown > 0f; }
    }

    public bool BeamCooldown
    {
        get { return beam_cooldown > 0f; }
    }

    public bool TargetCanBeAttacked
    {
        get
        {
            return ( targeter.Target != null
                && UnitInRange(targeter.Target) );
        }
    }

    /// <summary>
    /// Compares GetDistance from this unit with AttackRange, and also requires line of sight from
    /// the targeter.
    /// </summary>
    public bool UnitInRange(Unit candidate)
    {
        return ( candidate != null
            && candidate.GetDistance(unit) <= AttackRange
            && targeter.HasLOS(candidate) );
    }

    private Targeter.TargetFilter filter;

    void Awake()
    {
        // Cached once so the method group is not converted to a new delegate every frame.
        filter = TargetFilter;
    }

    // Use this for initialization
    void Start()
    {
        // init muzzles
        if (muzzlesByName != null && muzzlesByName.Length > 0)
        {
            // A name that is not found leaves its slot null in both arrays; muzzlesByName replaces
            // any muzzles assigned in the inspector.
            muzzles = new GameObject[muzzlesByName.Length];

            if (beamer)
                beamer.muzzles = new Transform[muzzlesByName.Length];

            for (int i = 0; i < muzzlesByName.Length; i++)
            {
                Transform tmp = Util.FindRecursive(this.transform, muzzlesByName[i]);
                if (tmp != null)
                {
                    muzzles[i] = tmp.gameObject;

                    if (beamer)
                        beamer.muzzles[i] = tmp;
                }
            }
        }
    }

    private void OnEnable()
    {
        // try and sync up the beamer
        if (beamer)
        {
            // Reapplies beamPrefab to the Beamer each time this component is enabled and clears
            // the Beamer's target effect.
            beamer.Prefab = beamPrefab;
            beamer.TargetFXPrefab = null;
        }
    }

    private void OnDisable()
    {
        UpdateTargetLock(null);
    }

	void Update()
    {
        // When Health cannot work, the lock is released and the beam is switched off before any
        // timer ticks, so the cooldowns pause meanwhile.
        if (!health.CanWork)
        {
            UpdateTargetLock(null);
            if (beamer)
                beamer.enabled = false;
            return;
        }

        // dumb timers
        attack_cooldown -= Time.deltaTime;
        retarget_cooldown -= Time.deltaTime;

        // Passing loseTarget lets the Targeter drop a target that is out of range or sight.
        bool loseTarget = !TargetCanBeAttacked;
        targeter.UpdateTarget(acquireRange, loseRange, requireTag, filter, null, loseTarget);

        // A new target delays the first attack by retargetPeriod and the beam by beamCooldownTime.
        if (targeter.TargetChanged)
        {
            retarget_cooldown = retargetPeriod;
            beam_cooldown = beamCooldownTime;
        }

        if (autoLockTargets)
        {
            UpdateTargetLock(targeter.Target);
        }

        // do the attack
        if (targeter.Target != null && ReadyToAttack && TargetCanBeAttacked)
        {
            if (isBeam)
                DoBeamDamage(targeter.Target);
            else
                Attack(targeter.Target);
        }

        // target the turret if we have one
        if (turret)
            turret.Target = targeter.Target != null ? new Vector3?(targeter.Target.transform.position) : null;

        // also beam
        if (beamer)
        {
            // The beam runs in a cycle. beam_time grows while firing and, once past beamTime, sets
            // the beam cooldown; that stops firing on the next frame, resets beam_time and lets
            // the cooldown count down. With beamTime 2 and beamCooldownTime 3, the beam runs about
            // 2 s and rests about 3 s.
            bool firing = !RetargetCooldown && !BeamCooldown && TargetCanBeAttacked && (!agent || agent.Aiming);
            beamer.enabled = firing;
            beamer.Target = targeter.Target;

            if (firing)
            {
                beam_time += Time.deltaTime;
                if (beam_time > beamTime)
                {
                    beam_cooldown = beamCooldownTime;
                }
            }
            else
            {
                beam_time = 0f;
                beam_cooldown -= Time.deltaTime;
            }
        }
	}

    private Unit lastTarget;

    /// <summary>
    /// Removes this unit's lock from the last locked unit, and adds one to the targeter's current
    /// target when newTarget is non-null. With autoLockTargets this runs every frame, dropping and
    /// re-adding the lock each time.
    /// </summary>
    private void UpdateTargetLock(Unit newTarget)
    {
        if (lastTarget)
        {
            lastTarget.RemoveTargetLock(this.unit);
        }

        if (newTarget)
        {
            targeter.Target.AddTargetLock(this.unit);
        }

        lastTarget = newTarget;
    }

    private void OnDrawGizmosSelected()
    {
        if (unit)
        {
            DebugExtension.DrawCircle(transform.position, Color.blue, unit.radius + AttackRange);
        }

        if (targeter && targeter.Target)
        {
            DebugExtension.DrawCircle(targeter.Target.transform.position, Color.red, targeter.Target.radius);
        }
    }

    private void DoBeamDamage(Unit target)
    {
        // don't bother with visual effect for now?
        if (instantDamage)
        {
            target.health.TakeDamage(AttackDmg);
            // also trigger target's attack
            if (target.combat)
            {
                target.combat.AttackedBy(unit);
            }
        }
        // Damage applies only with instantDamage, but the cooldown resets either way, so the
        // attack rate stays the same.
        attack_cooldown = AttackPeriod;
    }

    void Fire(Vector3 start_pt, Vector3 target_dir)
    {
        unit.sounds.PlaySound("shoot");
        GameObject proj_go = Instantiate(projectile, start_pt, Quaternion.LookRotation(target_dir), DynamicParent.FX);
        // Pushes the projectile along the normalized direction with force projectileSpeed; the
        // Projectile carries damage and source only when instantDamage is off.
        proj_go.GetComponent<Rigidbody>().AddForce(target_dir * projectileSpeed);

        // attached projectile logic
        if (!instantDamage)
        {
            Projectile proj = proj_go.GetComponent<Projectile>();
            if (proj)
            {
                proj.damage = AttackDmg;
                proj.source_unit = unit;
            }
        }
    }

    void Attack(Unit target)
    {
        // attack animations
        if (animator)
        {
            animator.SetTrigger("Attack");
        }

        if (instantDamage)
        {
            target.health.TakeDamage(AttackDmg);
            // also trigger target's attack
            if (target.combat)
            {
                target.combat.AttackedBy(unit);
            }
        }
        attack_cooldown = AttackPeriod;

        // visual effect
        Vector3 start_pt = GetAttackStartPoint();
        Vector3 target_pt = target.transform.position;
        // Aims at a height equal to the target's radius rather than at its pivot.
        target_pt.y = target.radius;
        Vector3 target_dir = (target_pt - start_pt).normalized;

        if (shootFX)
        {
            GameObject shoot_go = Instantiate(shootFX, Vector3.zero, Quaternion.identity, DynamicParent.FX);
            LineRenderer line = shoot_go.GetComponent<LineRenderer>();
            line.SetPosition(0, start_pt);
            line.SetPosition(1, target_pt);
        }

        // With animFired set, the projectile waits for OnRangedFire from the animation instead.
        if (projectile && !animFired)
        {
            Fire(start_pt, target_dir);
        }
    }

    // message from targeter/ally that we were attacked
    public void AttackedBy(Unit attacker)
    {
        // Only a unit without a target takes the attacker as a suggested target, so a current
        // target is never replaced.
        if (targeter.Target == null)
        {
            targeter.SuggestTarget(attacker, loseRange);
        }
    }

    // interface from engineer_punch anim
    public void OnAnimAttackContact()
    {
        // just do damage rather than spawning a projectile

        Unit target = targeter.Target;

        // Contact damage skips the range and readiness checks and does not reset attack_cooldown.
        if (target)
        {
            target.health.TakeDamage(AttackDmg);
            unit.sounds.PlaySound("attack_contact");

            // also trigger target's attack
            if (target.combat)
            {
                target.combat.AttackedBy(unit);
            }
        }
    }

    public void OnMeleeSwipe(int leftRightIdx)
    {
        // Play Audio
        unit.sounds.PlaySound("attack");

        if ( meleeFX && meleeFXSpawnBone.Length > 0)
        {
            // The index is clamped to the last bone name: index 1 with one name uses that single
            // name.
            string bone_name = meleeFXSpawnBone[Mathf.Min(leftRightIdx, meleeFXSpawnBone.Length - 1)];
            Transform bone = Util.FindRecursive(transform, bone_name);

            if (bone)
            {
                GameObject fx = GameObject.Instantiate(meleeFX, bone.position, Quaternion.LookRotation(transform.forward, transform.up), DynamicParent.FX);
                // flip the fx horizontally if hit by right hand
                if (leftRightIdx == 1)
                {
                    fx.transform.localScale = new Vector3(-1f, 1f, 1f);
                }
            }
        }
    }

    public void OnRangedFire()
    {
        if (targeter.Target)
        {
            // visual effect
            Vector3 start_pt = GetAttackStartPoint();
            Vector3 target_pt = targeter.Target.transform.position;
            target_pt.y = targeter.Target.radius;
            Vector3 target_dir = (target_pt - start_pt).normalized;

            Fire(start_pt, target_dir);
        }
    }

    public void OnTaunt()
    {
        unit.sounds.PlaySound("taunt");
    }

    private bool TargetFilter(Unit target)
    {
        return target.isEnemyCombatTarget && target.health && target.health.IsTargetable;
    }

    private Vector3 GetAttackStartPoint()
    {
        Vector3 result;
        // The start point is chosen in order: the agent skin's muzzle, then the muzzles in turn,
        // then one unit above the pivot.
        if (agent  && agent.Skin && agent.Skin.Muzzle)
        {
            result = agent.Skin.Muzzle.position;
        }
        else if (muzzles.Length > 0)
        {
            // legacy fallback
            result = muzzles[current_muzzle].transform.position;
            // Round-robin: with three muzzles, successive shots use 0, 1, 2, 0.
            current_muzzle = (current_muzzle + 1) % muzzles.Length;
        }
        else
        {
            // fallbackier?
            result = transform.position + new Vector3(0f, 1f, 0f);
        }

        return result;
    }
}
