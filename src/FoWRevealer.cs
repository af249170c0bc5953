/*
 * Reveals fog-of-war cells within radius of this object whenever it enters a different grid cell,
 * and can optionally add the number revealed to the spawn threat.
 */
using UnityEngine;

public class FoWRevealer : MonoBehaviour
{
	public int radius = 1;

	int last_idx = -1;

	int overflow;

	public bool generateThreat;

	private void Update()
	{
		int index;
		if (MapController.Instance.FoWGrid.GetIndexAtPoint(transform.position, out index))
		{
			if (index != last_idx)
			{
				int revealed = MapController.Instance.FoWGrid.LOSReveal(index, radius, overflow);
				last_idx = index;

				if (generateThreat)
				{
					SpawnController.Instance.AddThreat(revealed);
				}
			}
		}
	}

	public void Refresh()
	{
		// Setting last_idx to -1 makes Update redo the reveal even though the cell has not
		// changed.
		last_idx = -1;
		Update();

		MapController.Instance.FoWGrid.Refresh();
	}
}
