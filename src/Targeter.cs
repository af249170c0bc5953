/*
 * Picks a combat target and an optional follow target for this unit. Each UpdateTarget call first
 * drops invalid targets. Then, on a random 0.2 to 0.4 second cooldown, it prefers the follow
 * target or rescans Unit.instances for the lowest priority, which is distance by default. A
 * suggested attacker is the fallback when nothing is in range. Follow and Unfollow add and remove
 * a target lock on the followed unit, which drives that unit's indicator ring and IsUnderAttack.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AutoGet))]
[RequireComponent(typeof(Unit))]
public class Targeter : MonoBehaviour
{
    /** Filter for target candidate */
    public delegate bool TargetFilter(Unit target);
    /** Calculate target priority, lower is higher */
    public delegate float TargetPriority(Unit target);

    /// <summary>
    /// These defaults apply until Follow sets the approach band.
    /// </summary>
    private float follow_approach_max = 3;
    private float follow_approach_min = 2;
    
    [AutoGet]
    private Unit unit;
    private float retarget_cooldown;
    private bool target_changed;
    private Unit target;
    private Unit follow_target;
    private Unit suggested_target = null;

    public Unit Target { get => target; set => target = value; }
    public Unit FollowTarget => follow_target;
    public bool TargetChanged => target_changed;

    /// <summary>
    /// A followed unit with no Health component counts as alive.
    /// </summary>
    public bool FollowTargetAlive
    {
        get { return follow_target && (!follow_target.health || !follow_target.health.IsDead); }
    }

    public float DistanceToTarget {
        // Gives 0 with no target, so the loseRange check in UpdateTarget never clears an empty
        // slot.
        get => target ? unit.GetDistance(target) : 0f;
    }
    public float DistanceToFollowTarget {
        get => follow_target ? unit.GetDistance(follow_target) : 0f;
    }

    public bool FollowApproachReached
    {
        get
        {
            // Line of sight is required. Inside the minimum distance the approach is reached
            // outright; between minimum and maximum it is reached only if the followed unit is not
            // moving away. With min 2 and max 3, a distance of 2.5 counts unless the unit is
            // walking away.
            if (follow_target && HasFollowLOS)
            {
                if (DistanceToFollowTarget < follow_approach_min)
                {
                    return true;
                }
                else if (DistanceToFollowTarget < follow_approach_max && !FollowTargetMovingAway)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public bool FollowTargetMovingAway
    {
        get
        {
            // A positive dot product between the followed unit's velocity direction and the
            // direction from this unit to it means it is heading away. A unit without a path
            // counts as not moving away.
            if (follow_target && follow_target.agent && follow_target.agent.hasPath)
            {
                Vector3 move_dir = follow_target.agent.velocity.normalized;
                Vector3 pos_dir = (follow_target.transform.position - unit.transform.position).normalized;
                return Vector3.Dot(move_dir, pos_dir) > 0;
            }

            return false;
        }
    }

    public bool HasFollowLOS
    {
        get => follow_target && HasLOS(follow_target);
    }

    /// <summary>
    /// Releasing the lock here keeps the followed unit from still listing this one after it is
    /// disabled.
    /// </summary>
    void OnDisable()
    {
        Unfollow();
    }

    public void UpdateTarget(float acquireRange, float loseRange, string requireTag, TargetFilter targetFilter, TargetPriority priorityFn = null, bool request_retarget = false)
    {
        Unit old_target = target;

        // Only deactivation ends a follow here. A dead but active follow target is kept, and
        // FollowTargetAlive reports that.
        if (follow_target && !ValidFollowTarget(follow_target))
        {
            Unfollow();
        }
        
        // lose target?
        if ((target && !CanTarget(target, targetFilter)) || DistanceToTarget > loseRange)
        {
            target = null;
        }

        retarget_cooldown -= Time.deltaTime;

        // suggested targets should skip the cooldown
        if (suggested_target)
        {
            retarget_cooldown = 0;
        }

        if (retarget_cooldown <= 0)
        {
            // if target follow, abandon current target
            if (follow_target && follow_target != target && CanAcquireTarget(follow_target, acquireRange, requireTag, targetFilter))
            {
                target = follow_target;
            }
            else if (request_retarget || !target)
            {
                Retarget(acquireRange, requireTag, targetFilter, priorityFn);
            }

            // This limits retargeting to once per 0.2 to 0.4 seconds, unless a suggestion zeroes
            // it.
            retarget_cooldown = Random.Range(0.2f, 0.4f);
        }

        // Compared with the target held on entry, so it is true only for the call in which the
        // target changed.
        target_changed = old_target != target;
    }

    public void Follow(Unit unit, float minApproach, float maxApproach)
    {
        // Switching to another unit releases the old lock first. Calling Follow again with the
        // same unit only updates the approach band and adds no second lock.
        if (follow_target != unit)
        {
            Unfollow();
        }

        if (!follow_target)
        {
            follow_target = unit;
            follow_target.AddTargetLock(this.unit);
        }

        follow_approach_max = maxApproach;
        follow_approach_min = minApproach;
    }

    public void Unfollow()
    {
        if (follow_target)
        {
            follow_target.RemoveTargetLock(unit);
        }

        follow_target = null;
    }

    bool CanAcquireTarget(Unit candidate, float acquireRange, string requireTag, TargetFilter targetFilter)
    {
        return unit.GetDistance(candidate) < acquireRange && candidate.CompareTag(requireTag) && CanTarget(candidate, targetFilter);
    }

    void Retarget(float acquireRange, string requireTag, TargetFilter targetFilter, TargetPriority priorityFn)
    {
        Unit best_target = null;
        float best_priority = float.MaxValue;
        // find nearest valid candidate
        foreach (var p in Unit.instances)
        {
            if (CanAcquireTarget(p, acquireRange, requireTag, targetFilter))
            {
                // The lowest priority wins, and a tie keeps the earlier unit in Unit.instances.
                // Without priorityFn, the nearest unit by edge distance wins.
                float priority = priorityFn != null ? priorityFn(p) : unit.GetDistance(p);
                if (priority < best_priority)
                {
                    best_target = p;
                    best_priority = priority;
                }
            }
        }

        // The suggestion is consumed on every retarget, even when a candidate in range wins. It is
        // taken only if it still passes the tag, filter and line-of-sight checks, with no range
        // limit.
        Unit suggestion = suggested_target;
        suggested_target = null;

        if (best_target)
        {
            target = best_target;
        }
        else if (suggestion && CanAcquireTarget(suggestion, float.PositiveInfinity, requireTag, targetFilter))
        {
            target = suggestion;
        }
    }

    bool CanTarget(Unit target, TargetFilter targetFilter)
    {
        if (!target.gameObject.activeInHierarchy || (target.health && target.health.IsDead))
        {
            return false;
        }

        if (!targetFilter(target))
        {
            return false;
        }

        if (!HasLOS(target))
        {
            return false;
        }

        return true;
    }

    bool ValidFollowTarget(Unit target)
    {
        if (!target.gameObject.activeInHierarchy)
        {
            return false;
        }

        return true;
    }

    public bool HasLOS(Unit target)
    {
        return MapController.Instance.GroundGrid.HasLOS(transform.position, target.transform.position);
    }

    /// <summary>
    /// Suggest a fallback target, used on the next retarget (skipping the cooldown) when no
    /// other candidate is within acquisition range.
    /// </summary>
    public void SuggestTarget(Unit attacker, float loseRange)
    {
        // Only attackers already within loseRange are stored.
        if (unit.GetDistance(attacker) < loseRange)
        {
            suggested_target = attacker;
        }
    }

    /// <summary>
    /// Returns every acquirable unit in Unit.instances order, not sorted by priority.
    /// </summary>
    public List<Unit> GetAllTargets(float acquireRange, string requireTag, TargetFilter targetFilter)
    {
        List<Unit> targets = new List<Unit>();
        foreach (var p in Unit.instances)
        {
            if (CanAcquireTarget(p, acquireRange, requireTag, targetFilter))
            {
                targets.Add(p);
            }
        }

        return targets;
    }
}
