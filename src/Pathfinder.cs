using System;
using System.Collections.Generic;
using UnityEngine;

public class Pathfinder : MonoBehaviour {

	[Header("Scene References")]
	[SerializeField]
	private HexGrid navGrid;
	
	private PathSearch search = new PathSearch();
	private List<int> 	neighbours = new List<int>();

	private static Pathfinder instance;
	public static Pathfinder Instance {
		get {
			return instance;
		}
	}

     /// <summary>
     ///     A priority queue with an O(n) insert that uses binary search to maintain order of the queue and an O(1) dequeue.
     /// </summary>
     private class FrontierList : List<FrontierNode> {

     	 public FrontierList(int capacity) : base(capacity) {
			
		}
		 
        /// <summary>
        ///     Enqueues an item with the specified priority.
        /// </summary>
        /// <param name="node">item</param>
        /// <param name="priority">priority</param>
        internal void Enqueue(int node, float priority) {
            FrontierNode newNode = new FrontierNode  { node = node, priority = priority };
            // BinarySearch returns the complement of the insertion point when there is no equal
            // entry. On an equal priority it inserts at the found index.
            var index = BinarySearch(newNode);
            if (index < 0)
                Insert(~index, newNode);
            else
                Insert(index, newNode);
        }

        /// <summary>
        ///     Removes and returns the item with the lowest priority.
        /// </summary>
        /// <returns>item</returns>
        internal int Dequeue() {
            // The list is sorted by descending priority, so the lowest sits last and removing it
            // is O(1). For example, with stored 5, 3, 1, Dequeue returns the node with 1.
            var lastIndex = Count - 1;
            var frontItem = this[lastIndex];
            RemoveAt(lastIndex);
            return frontItem.node;
        }
    }

    // Frontier PQ node with a comparison override
	private struct FrontierNode : IComparable<FrontierNode> {
        public int node;
        public float priority;
        public int CompareTo(FrontierNode other) {
            // The comparison is reversed on purpose, which gives the descending order Dequeue
            // relies on.
            return other.priority.CompareTo(priority);
        }
    }

	private class PathSearch {

		public PathStatus status;
		public PathParams path_params;
		public Vector3 start_pos;
		public Vector3 goal_pos;
		public int start;
		public int goal;
		public int nearest;
		public float nearest_h;

		// Open set and came_from / cost_so_far
		public FrontierList frontier = new FrontierList(10000);
		public Dictionary<int, int> came_from = new Dictionary<int, int>();
		public Dictionary<int, float> cost_so_far = new Dictionary<int, float>();

		public void Reset() {
			frontier.Clear();
			came_from.Clear();
			cost_so_far.Clear();
			status = PathStatus.Running;
		}
	}
	
	public class Path {
		public bool IsValid {
			get {
				// A path needs the start plus at least one more point, because next reads
				// points[1].
				return points.Count > 1;
			}
		}

		public List<Vector3> points = new List<Vector3>(1000);

		// Get the first point of the current path
		public Vector3 start {
			get {
				return points[0];
			}
		}
		public Vector3 next {
			get {
				return points[1];
			}
		}
		public Vector3 end {
			get {
				return points[points.Count - 1];
			}
		}

		// Remove first and return true if there's still a path 
		public bool Advance() {
			// Drops the point just reached. Returns false once only the end point remains.
			points.RemoveAt(0);
			if ( points.Count > 1 ) {
				return true;
			} else {
				return false;
			}
		}

		// Clear path
		public void Reset() {
			points.Clear();
		}
	}

	public struct PathParams {
		public bool allow_nearest;
		public bool avoid_walls;
		public int min_wall_distance;
		public bool skip_simplify;
	}

	private enum PathStatus {
		Running,
		Success,
		Failed
	}

	private void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		
	}

	void OnDestroy() {
		instance = null;
	}
	
	public void FindPath( Path path, Vector3 from, Vector3 to, PathParams path_params) {

		path.Reset();
		// One search object is reused for every call, so each search starts by clearing its state.
		search.Reset();

		search.start_pos  		= from;
		search.goal_pos    		= to;
		search.path_params 		= path_params;

		int start = -1;
		int goal  = -1;
		// If either position is off the grid, the path stays empty and IsValid is false.
		if ( !IndexFromPos( search.start_pos, out start) || !IndexFromPos (search.goal_pos, out goal) ) {
			Debug.Log( string.Format("PATH INVALID [{0}] {1} to [{2}] {3} ", start, from, goal, to) );
			return;
		}
	
		search.start = start;
		search.goal = goal;

		search.nearest	 = search.start;
		// Tracks the explored cell with the lowest heuristic, used as a fallback goal when
		// allow_nearest is set.
		search.nearest_h = Heuristic(search.goal, search.start);

		search.frontier.Enqueue(search.start, 0);
		search.cost_so_far[search.start] = 0;

		int steps = 0;
		// If the goal cell isn't free, we can never reach it. Exit early
		if ( CanPathToCell(search.goal) || search.path_params.allow_nearest ) {
			while(search.status == PathStatus.Running){
				Step(search);
				steps++;
			}
		} else {
			search.status = PathStatus.Failed;
		}

		if ( search.status == PathStatus.Success ) {
			// Build path
			int cell = search.goal;

			// Silly edge case where we're already on the goal, return a solid 2 point path
			if (search.goal == search.start ) {
				// Start and goal share a cell, so two points are returned to keep IsValid true and
				// next readable.
				path.points.Add(search.start_pos);
				path.points.Add(search.goal_pos);
			} else {
				// The start cell never gets a came_from entry, so the walk back stops there.
				// Points are gathered goal-first and reversed below.
				path.points.Add( PosFromIndex(cell) );
				while ( search.came_from.TryGetValue( cell, out cell ) ) {
					path.points.Add( PosFromIndex(cell) );
				}
				path.points.Add(search.start_pos);

				// Swap final point with goal position
				path.points[0] = search.goal_pos;

				// Backwards, point 0 is ours so we can garauntee the "next" is valid
				path.points.Reverse();
			}

			// Fine tune path
			if ( !search.path_params.skip_simplify ) {
				Simplify( path, search.path_params );
			}
		} else {
			Debug.Log( string.Format("PATH FAILED [{0}] {1} to [{2}] {3} after {4} steps", start, from, goal, to, steps) );
		}		
	}

	private void Step( PathSearch search ) {

		// No reachable path!
		if ( search.frontier.Count == 0 ) {
			if ( search.path_params.allow_nearest ) {
				search.goal 	 = search.nearest;
				// The goal moves to the nearest cell's tile centre, so the path ends there rather
				// than at the requested position.
				search.goal_pos  = navGrid.GetTileCenter(search.goal);
				search.status = PathStatus.Success;
			} else {
				search.status = PathStatus.Failed;
			}
			return;
		}
		
		// Pop next off
		int from = search.frontier.Dequeue();
		HexCell from_cell = navGrid.GetCell(from);
		
		// All done
		if ( from == search.goal ) {
			search.status = PathStatus.Success;
			return;
		}

		Neighbours( neighbours, from, search.goal );
		foreach ( int cell in neighbours ) {
			HexCell to_cell = navGrid.GetCell(cell);
			if ( to_cell.walldistance >= search.path_params.min_wall_distance || ( to_cell.walldistance > from_cell.walldistance ) ) {
				float new_cost = search.cost_so_far[from] + Cost(from, to_cell, search.path_params);
				
				float neighbour_cost;
				bool exists = search.cost_so_far.TryGetValue(cell, out neighbour_cost);
				if ( !exists || new_cost < neighbour_cost ) {
					search.cost_so_far[cell] = new_cost;
					float h = Heuristic(search.goal, cell);
					if ( search.path_params.allow_nearest && h < search.nearest_h) {
						search.nearest 	 = cell;
						search.nearest_h = h;
					}
					// f = g + h. For example, cost 4 so far plus 3 hex steps to the goal gives
					// priority 7.
					float priority = new_cost + h;
					search.frontier.Enqueue(cell, priority);
					// No decrease-key: a cheaper route adds a second frontier entry for the cell,
					// and the older one is popped later.
					search.came_from[cell] = from;
				}
			}
		}

		// The neighbour buffer is shared between steps, so it is emptied before the next one.
		neighbours.Clear();
	}

	private float Cost( int from, HexCell cell, PathParams path_params ) {

		// Prefer moving away from walls
		if ( path_params.avoid_walls ) {
			// A cell with wall distance 0 costs 7, 1 costs 4, and 2 or more costs 1. Without
			// avoid_walls every step costs 1.
			int wall_cost = Mathf.Min(2, cell.walldistance);
			return 7 - wall_cost * 3;
		}

		return 1;
	}

	private void Neighbours( List<int> neighbours, int start, int goal ) {
		navGrid.Neighbours(neighbours, start, goal);
	}

	private bool IndexFromPos( Vector3 start_pos, out int index ) {
		return navGrid.GetIndexAtPoint(start_pos, out index);
	}

	private Vector3 PosFromIndex( int index ) {
		return navGrid.GetTileCenter(index);
	}
			
	private float Heuristic(int goal, int next) {
		return navGrid.HexDistance( goal, next );
	}

	private void Simplify(Path path, PathParams path_params) {
		int i = 0;
		// Removes the middle point while the line from i to i+2 is clear, then retries the same i.
		// The first and last points are never removed.
		while ( i < (path.points.Count - 2) ) {
			if ( navGrid.IsPathClear(path.points[i], path.points[i+2], path_params) ) {
				path.points.RemoveAt(i + 1);
			} else {
				++i;
			}
		}
	}

	private bool CanPathToCell( int cell ) {
		return navGrid.IsCellPathable( cell, cell );
	}
}
