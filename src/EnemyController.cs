/*
 * Drives an enemy's movement and facing. With a target, it chases to the target's approach
 * position, builds a new path when it has none or the target strays or changes, and stops within
 * ApproachDist. Without a target, it wanders around its spawn point when leashed, or else heads
 * for the closest targetable Player-tagged unit unless idle. Each Update also turns toward the
 * steering point or the target and feeds Moving and HasTarget to the Animator; Start tunes the
 * agent and turns on Combat's automatic target locks.
 */
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    // pathing
    public float ApproachDist = 1f;
    public float minWanderDist = 3f;
    public float maxWanderDist = 10f;

    public float rotationSpeed = 25f;

    public bool chase = true;

    // leashing
    public bool leash;
    public Vector3 leashPos;
    public float leashMin;
    public float leashMax;

    public bool idle;

    // cached components
    [AutoGet] private HexGridAgent agent;
    [AutoGet] private Animator animator;

    [AutoGet] private Health health;
    [AutoGet] private Unit unit;
    [AutoGet] private Combat combat;
    [AutoGet] private UnitSounds unitSounds;

    [AutoGet] private Targeter targeter;

    [AutoGet] private Rigidbody rb;

	// Use this for initialization
	void Awake ()
    {
        // The leash centre is the spawn position, overriding any inspector value.
        leashPos = transform.position;
    }

    void Start()
    {
        agent.navAllowNearest = true;
        agent.navAvoidWalls = true;

        combat.autoLockTargets = true;
    }

    public bool Moving
    {
        get { return agent && agent.Moving; }
    }

    public bool HasArrived
    {
        get
        {
            // Measures to the target when there is one, else to the destination. Inside
            // ApproachDist, being stopped or having no path counts as arrived, and while wandering
            // so does merely being close.
            if (!agent.pathPending && agent.isOnNavMesh)
            {
                float distance = targeter.Target != null ?
                    targeter.DistanceToTarget :
                    unit.GetDistance(agent.destination);
                if (distance <= ApproachDist)
                {
                    if (!agent.hasPath || Mathf.Approximately(agent.velocity.sqrMagnitude, 0f))
                    {
                        return true;
                    }
                    else if (targeter.Target == null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public bool TargetMoved
    {
        get
        {
            if (targeter.Target != null)
            {
                Vector3 targetPos = targeter.Target.transform.position;

                // With ApproachDist 1 and a combined radius of 1, the target must be more than 2
                // units from the destination to trigger a new path.
                float dist = (targetPos - agent.destination).magnitude;

                // consider target to have moved once they are further than approach distance from our destination
                if (dist - targeter.Target.CombinedRadius(unit) > ApproachDist)
                    return true;
            }
            return false;
        }
    }

    private void TurnToFace(Vector3 lookTarget)
    {
        Vector3 lookDir = lookTarget - transform.position;
        // Flattened so the unit only turns about the vertical axis; below 0.1 units the facing is
        // left alone.
        lookDir.y = 0f;

        if (lookDir.sqrMagnitude > 0.01f)
        {
            Quaternion look = Quaternion.LookRotation(lookDir);
            // Slerps by deltaTime times rotationSpeed: at 60 fps and 25, each frame covers about
            // 42% of the remaining turn, and factors of 1 or more snap.
            look = Quaternion.Slerp(transform.rotation, look, Time.deltaTime * rotationSpeed);
            agent.SetRotation(look);
        }
    }

    /// <summary>
    /// Remembered so the wander path is requested again if the agent loses it without arriving.
    /// </summary>
    private Vector3? wanderTarget;

    void Update()
    {
        if (health.IsDead)
            return;

        // regardless
        if (HasArrived)
        {
            // stop chasing
            agent.ResetPath();
            // Clearing the wander point along with the path on arrival lets the branches below
            // pick a new one.
            wanderTarget = null;
        }

        if (targeter.Target != null)
        {
            wanderTarget = null;

            if (targeter.TargetChanged)
            {
                unitSounds.PlaySound("taunt");
            }

            if (targeter.DistanceToTarget > ApproachDist && chase)
            {
                // Builds a new path only when needed rather than every frame.
                if (!agent.hasPath || TargetMoved || targeter.TargetChanged)
                {
                    Vector3 destPos = targeter.Target.GetApproachPosition(unit);

                    agent.SetDestination(destPos);
                }
            }
            else
            {
                if (agent.hasPath)
                {
                    agent.ResetPath();
                }
            }
        }
        // no target
        else
        {
            if (targeter.TargetChanged)
            {
                agent.ResetPath();
            }

            // walk around
            // don't pick a new one if we're still going somewhere
            if (!agent.hasPath && !agent.pathPending)
            {
                // A path is requested only when none exists or is pending, and a remembered wander
                // point is resumed rather than replaced.
                if (wanderTarget == null)
                {
                    if (leash)
                    {
                        // random point inside leash
                        Vector3 candidate = leashPos + Util.RandomOnXZCircleRange(minWanderDist / 2f, (minWanderDist + maxWanderDist) / 2f);

                        // With the defaults 3 and 10, the radii passed are 1.5 and 6.5.
                        SetWanderTarget(candidate);
                    }
                    else if (!idle)
                    {
                        // follow closest player unit
                        Unit target = GetClosestPlayerUnit();
                        if (target)
                        {
                            Vector3 candidate = target.GetApproachPosition(unit);

                            // do the thing
                            SetWanderTarget(candidate);
                        }
                    }
                }
                else
                {
                    // resume the current wander target
                    agent.SetDestination(wanderTarget.Value);
                }
            }
        }

        // turn to face
        if (Moving)
        {
            TurnToFace(agent.steeringTarget);
        }
        else if (targeter.Target != null)
        {
            TurnToFace(targeter.Target.transform.position);
        }
        
        // animation
        animator.SetBool("Moving", Moving);
        animator.SetBool("HasTarget", targeter.Target != null);
    }

    /// <summary>
    /// Scans every unit linearly; ties keep the first one found, and null means no targetable
    /// Player-tagged unit exists.
    /// </summary>
    private Unit GetClosestPlayerUnit()
    {
        Unit result = null;
        float result_dist = float.MaxValue;

        foreach (Unit candidate in Unit.instances)
        {
            if (candidate.CompareTag("Player") && candidate.health && candidate.health.IsTargetable)
            {
                float candidate_dist = unit.GetDistance(candidate);
                if (candidate_dist < result_dist)
                {
                    result_dist = candidate_dist;
                    result = candidate;
                }
            }
        }

        return result;
    }

    private void OnDrawGizmosSelected()
    {
        if (unit)
        {
            // Draws the approach radius around the unit, plus the path end and the velocity.
            DebugExtension.DrawCircle(transform.position, Color.yellow, unit.radius + ApproachDist);
        }

        if (agent)
        {
            if (agent.hasPath)
            {
                Gizmos.DrawLine(transform.position, agent.destination);
            }
            Gizmos.color = Color.red;
            Gizmos.DrawRay(transform.position, agent.velocity);
        }
    }

    public void SetWanderTarget(Vector3 dest)
    {
        wanderTarget = dest;
        if (agent)
            agent.SetDestination(dest);
    }

    /// <summary>
    /// Any non-zero value makes the body kinematic and zeroes its velocity.
    /// </summary>
    public void SetKinematic(int enable)
    {
        rb.isKinematic = enable != 0;
        if (rb.isKinematic)
        {
            rb.velocity = Vector3.zero;
        }
    }
}
