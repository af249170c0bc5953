using System.Collections.Generic;
using UnityEngine;

public class Blocker : MonoBehaviour {

	[Range(0,5)]
	public int radius;

	public int[] indices;

	public bool blockNav = true;

	void Start () {
		MarkBlocked(true);
	}

	/// <summary>
	/// Unblocks on disable, while blocking happens in Start; a re-enabled blocker is not stamped
	/// again.
	/// </summary>
	private void OnDisable () {
		MarkBlocked(false);
	}

	private void MarkBlocked(bool blocked) {
		if (MapController.Instance && MapController.Instance.GroundGrid) {
			// A footprint with indices replaces the radius stamp; radius and blockNav then have no
			// effect.
			if (indices != null && indices.Length > 0) {
				StampFootprint(blocked);
			} else {
				// use this component to mark ground blocked or not
				MapController.Instance.GroundGrid.ConstructionBlock (transform.position, radius, blocked);
				if (blockNav) {
					MapController.Instance.GroundGrid.NavBlock(transform.position, radius, blocked);
				}
			}
		}
	}

	private void StampFootprint(bool blocked) {
		HexCell cell = MapController.Instance.GroundGrid.GetCellAtPoint(transform.position);
		// element i of indices already corresponds to 2-bit value i of exit mask.
		int rotation = (int)Mathf.Floor((transform.rotation.eulerAngles.y + 30f) / 60f);
		List<int> exits = new List<int>(indices);
		MapController.Instance.GroundGrid.MarkEnviroFootprint(cell, exits, rotation, blocked);
	}
}
