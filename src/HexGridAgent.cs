/*
 * Moves a rigidbody either along a Pathfinder path or in a direct-drive direction, exposing
 * properties shaped like those of Unity's NavMeshAgent. SetDestination fills the path and records
 * its end in a static dictionary shared by all agents. FixedUpdate pushes toward the next path
 * point, easing off near the destination, and advances through the points. It uses the shared
 * destinations to declare arrival when two agents crowd the same end point. Rotation is applied
 * every physics step from the value stored by SetRotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class HexGridAgent : MonoBehaviour
{
    public float radius;
    public float speed;
    public float breakingDistance = 1.0f;
    public float stoppingDistance;
	public bool navAllowNearest;
	public bool navAvoidWalls;
	public int navMinWallDistance;

	[AutoGet]
	private Rigidbody rb;

	/// <summary>
	/// Maps each agent with a valid path to that path's end. Entries are removed by ResetPath,
	/// which also runs on destroy, and are read by IsOverlappedArrival.
	/// </summary>
	private static Dictionary<HexGridAgent, Vector3> destinations = new Dictionary<HexGridAgent, Vector3>();
	private static List<HexGridAgent> agents = new List<HexGridAgent>();
	Quaternion desiredRotation = Quaternion.identity;

	Pathfinder.Path path = new Pathfinder.Path();
	bool stop;
	bool directDrive;
	Vector2 drive;
	bool waiting;

	public bool hasPath { get { return path.IsValid; } }
	public bool isStopped { get { return stop; } set { stop = value; } }
	public bool pathPending { get { return false; } }
	public bool isOnNavMesh { get { return true; } }
	public float remainingDistance
	{
		get
		{
			if (hasPath)
			{
				// This is the straight-line distance to the path end, not the length along the
				// path.
				return (destination - transform.position).magnitude;
			}
			return 0;
		}
	}
	public Vector3 velocity
	{
		get
		{
			if (hasPath || directDrive)
			{
				// Returns the intended speed toward the steering point, not the rigidbody's actual
				// velocity.
				return (steeringTarget - transform.position).normalized * speed;
			}
			return Vector3.zero;
		}
	}
	public Vector3 destination
	{
		get
		{
			if (hasPath)
			{
				return path.end;
			}
			return transform.position;
		}
	}
	public Vector3 steeringTarget
	{
		get
		{
			if (directDrive)
			{
				return DirectDriving ? transform.position + DriveDirection : transform.position + transform.forward;
			}
			if (path.IsValid)
			{
				return path.next;
			}
			return transform.position + transform.forward;
		}
	}

	public Vector3 DriveDirection
	{
		get
		{
			// We want to move in the XZ plane, with the drive x and y corresponding to the XZ components
			var move = new Vector3(drive.x, 0, drive.y);
			if (move.sqrMagnitude > 0f)
			{
				return move.normalized;
			}
			return Vector3.zero;
		}
	}

	public bool DirectDriving
	{
		get
		{
			return drive.sqrMagnitude > 0.0f;
		}
	}

	public bool Moving
	{
		get
		{
			// An agent that has a path but is stopped or waiting does not count as moving.
			return ((hasPath || DirectDriving) && !isStopped && !waiting);
		}
	}

	public void ResetPath()
	{
		path.Reset();
		destinations.Remove(this);
	}

	public bool SetDestination(Vector3 target)
	{
		if (!Pathfinder.Instance)
		{
			Debug.Log("SetDestiation called but Pathfinder.Instance is null");
			return false;
		}

		Pathfinder.PathParams args = new Pathfinder.PathParams();
		args.allow_nearest = navAllowNearest;
		args.avoid_walls = navAvoidWalls;
		args.min_wall_distance = navMinWallDistance;
		// FindPath refills this agent's own path object, and only a valid result is recorded in
		// destinations.
		Pathfinder.Instance.FindPath(path, transform.position, target, args);

		if (path.IsValid)
		{
			destinations[this] = path.end;
			return true;
		}
		return false;
	}

	/// <summary>
	/// This is how we teleport
	/// </summary>
	/// <param name="newPosition"></param>
	/// <returns></returns>
	public bool Warp(Vector3 newPosition)
	{
			// The path is dropped so the agent does not steer back toward its old points after
			// teleporting.
			transform.position = newPosition;

			ResetPath();
			return true;
	}

	void Awake()
	{
	}

    void Start()
    {
		desiredRotation = transform.rotation;

		// Zero our Y position
		var old_pos = transform.position;
		// Y is zeroed once at start so the agent begins on the y = 0 plane.
		old_pos.y = 0;
		transform.position = old_pos;
    }

	void OnDestroy()
	{
		ResetPath();
	}

	void OnEnable()
	{
		agents.Add(this);
	}

	void OnDisable()
	{
		agents.Remove(this);
	}

	void FixedUpdate()
	{
		// Note that we can be stopped even if we have a path to drive, we pause incase we aquire a target
		waiting = false;
		if (!stop)
		{
			if (directDrive)
			{
				// Direct driving clears any path every step, so it overrides a destination.
				ResetPath();

				// Drive in a specified direction
				Vector3 force = DriveDirection * speed;
				rb.AddForce(force);
			}
			else if (hasPath)
			{
				Vector3 diff = path.next - rb.position;

				// Check if we are waiting on someone else to go
				waiting = ShouldWait();

				// Move towards our destination
				if (!waiting)
				{
					Vector3 destination_diff = destination - rb.position;
					// Slows down near the end. With breakingDistance 1 and 0.5 units left, the
					// factor is 0.5, and SmoothStep keeps it at 0.5, giving half force; at 2 units
					// it clamps to 1. The 0.01 floor prevents division by zero.
					float desired_speed_factor = Mathf.Clamp01(destination_diff.magnitude / Mathf.Max(0.01f, breakingDistance));
					desired_speed_factor = Mathf.SmoothStep(0.0f, 1.0f, desired_speed_factor);
					Vector3 force = (diff.normalized) * speed * desired_speed_factor;
					rb.AddForce(force);
				}

				// Check distance to end (for stopping, if last point, otherwise advance)
				var at_pathpoint = false;
				// With more than two points, the looser breakingDistance counts as reached.
				// Otherwise the agent needs stoppingDistance or an overlapping arrival.
				if (path.points.Count > 2)
				{
					at_pathpoint = diff.magnitude < breakingDistance;
				}
				else
				{
					at_pathpoint = diff.magnitude < stoppingDistance;
					if (!at_pathpoint)
					{
						at_pathpoint = IsOverlappedArrival();
					}
				}

				// Advance along the path, if failed, we are done
				if (at_pathpoint && !path.Advance())
				{
					ResetPath();
				}
			}
		}

		// Set rotation
		rb.MoveRotation(desiredRotation);
	}

	private void OnDrawGizmosSelected()
	{
		if (hasPath)
		{
			for (int i = 0; i < path.points.Count - 1; i++)
			{
				Gizmos.DrawLine(path.points[i], path.points[i + 1]);
				DebugExtension.DrawPoint(path.points[i + 1], 1f);
			}
		}
	}

	public void SetRotation(Quaternion rotation)
	{
		desiredRotation = rotation;
	}

	/// <summary>
	/// Applies when another agent's destination lies within the two radii of this one's. Each agent
	/// projects a point 1.5 radii ahead toward its steering target, and arrival counts only if each
	/// projection falls inside the other agent's circle. With radii of 0.5, destinations must be
	/// under 1.0 apart and projections land 0.75 ahead.
	/// </summary>
	bool IsOverlappedArrival()
	{
		foreach (var entry in destinations)
		{
			if (entry.Key != this)
			{
				var dest_diff = entry.Value - path.end;
				if (dest_diff.magnitude < (entry.Key.radius + radius))
				{
					// Either we or the other unit is overlapping the other's destination...
					var my_projection = transform.position + (steeringTarget - transform.position).normalized * radius * 1.5f;
					if (Util.PointInCircle(entry.Key.transform.position, entry.Key.radius, my_projection))
					{
						var unit_project = entry.Key.transform.position + (entry.Key.steeringTarget - entry.Key.transform.position).normalized * entry.Key.radius * 1.5f;
						if (Util.PointInCircle(transform.position, radius, unit_project))
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	bool ShouldWait()
	{
		return false;
	}

	public void SetDirectDrive(Vector2 dir)
	{
		// A zero direction turns direct driving off, the same as ClearDirectDrive.
		directDrive = dir.sqrMagnitude > 0.0f;
		drive = directDrive ? dir : Vector2.zero;
	}

	public void ClearDirectDrive()
	{
		directDrive = false;
		drive = Vector2.zero;
	}
}
