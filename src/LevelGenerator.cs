/*
 * Builds a planet level at runtime from the current planet and its biome data. GenerateLevel sets
 * lighting and fog, blocks the whole nav grid, then one of four layout routines carves open areas
 * on visGrid and navGrid and collects candidate spawn points. Those points are shuffled and handed
 * to the ship, dens, resources, pods and guards. Walls, distance-to-wall values, floor decor and
 * pickups follow, each stage reading the hasDecor and enviroBlock marks left by earlier ones, and
 * the grids are refreshed last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A negative order makes Unity run this component's callbacks before scripts left at the default
/// order of zero.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class LevelGenerator : MonoBehaviour {

	public GameObject wallCollider;
	/// <summary>
	/// The code indexes visGrid and navGrid cells with the same index, so both grids must share one
	/// cell layout.
	/// </summary>
	public HexGrid visGrid;
	public HexGrid navGrid;
	public HexGrid fogGrid;

	/// <summary>
	/// Written only when the ship node gets a spawn point; otherwise it keeps its previous value.
	/// </summary>
	[HideInInspector]
	public Vector3 shipStartPos;

	private const float tune = 4f;
	private const int wallColorIdx = 0;
	private const int outsideColorIdx = 1;
	private const int splotchColourIdx = 2;
	private const int lineColorIdx = 3;
	private const int insideColorIdx = 4;

	private enum NodeType {
		Ship = 0,
		Ore,
		Crystal,
		Den,
		Pod,
		GuardCreep
	}

	private void Start() {
	}

	/// <summary>
	/// Splits total into entries positive parts that sum to total, e.g. DivvyUp(3, 112) starts at
	/// 1,1,1 and spreads the remaining 109 in random chunks. When total is below entries the loop
	/// never runs and every part stays 1, so the sum then exceeds total.
	/// </summary>
	private int[] DivvyUp(int entries, int total) {
		int[] divs = new int[entries];
		for (int i = 0; i < entries; i++) { 
			divs[i] = 1;
		}
		int remaining = total - entries;

		while (remaining > 0) {
			// Chunks are 1 up to remaining/2 - 1, or exactly 1 once remaining drops below 6, so
			// remaining reaches exactly zero and never goes negative.
			int dist = UnityEngine.Random.Range(1, Mathf.Max(2, remaining / 2));
			int idx = UnityEngine.Random.Range(0, entries);
			divs[idx] += dist;
			remaining -= dist;	
		}
		return divs;
	}

	/// <summary>
	/// Carves a central hub with three spokes, then three outer sub-hubs each with three short
	/// branches.
	/// </summary>
	private void GenerateHubAndSpoke (ref List<Vector3> spawn_pts) {
		// The hub centre is always a spawn point, unlike the 90% chance used for most outer
		// joints.
		spawn_pts.Add(Vector3.zero);

		Vector3 startPoint = Vector3.zero;
		HexGrid g = visGrid;
		int index;
		g.GetIndexAtPoint(startPoint, out index);
		g.Paint(index, 5, insideColorIdx);
		g.Paint(index, 2, splotchColourIdx);
		navGrid.ClearEnviroBlock(index, 5, false);

		float angle = Util.RandomAngle();

		int spokes = 3;
		float angleStep = 1f/spokes;

		for (int i = 0; i < spokes; i++) {
			// Spoke ends sit 5*8 = 40 units out and are always added as spawn points.
			Vector3 endPoint = Util.PointOnCircle(5f*8f, angle);
			int endIndex;
			g.GetIndexAtPoint(endPoint, out endIndex);
			// Every feature uses the same sequence: a wide inside-colour line, an end blob, a thin
			// line-colour line, a splotch, then navGrid clearing the same width and radius so
			// walkable space matches what is drawn.
			g.PaintLine(index, endIndex, 2, insideColorIdx);
			g.Paint(endIndex, 3, insideColorIdx);
			g.PaintLine(index, endIndex, lineColorIdx);
			g.Paint(endIndex, 1, splotchColourIdx);
			navGrid.ClearLineEnviroBlock(index, endIndex, 2, false);
			navGrid.ClearEnviroBlock(endIndex, 3, false);

			spawn_pts.Add(endPoint);
			// Steps a third of a turn jittered by -30% to +10% of that step, i.e. between 0.233
			// and 0.367 of a turn, times 2π for radians.
			angle += (angleStep + UnityEngine.Random.Range(-angleStep*0.3f, angleStep*0.1f)) * Mathf.PI * 2f;
		}

		angle += Mathf.PI; //Stagger the rotation

		for (int i = 0; i < spokes; i++) {
			// Sub-hubs sit 7*8 = 56 units out and join straight to the centre; their branches are
			// 3*8 = 24 units long.
			Vector3 spokeOrigin = Util.PointOnCircle(7*8f, angle);
			int originIndex;
			g.GetIndexAtPoint(spokeOrigin, out originIndex);
			g.PaintLine(index, originIndex, 2, insideColorIdx);
			g.Paint(originIndex, 3, insideColorIdx);
			g.PaintLine(index, originIndex, lineColorIdx);
			g.Paint(originIndex, 1, splotchColourIdx);
			navGrid.ClearLineEnviroBlock(index, originIndex, 2, false);
			navGrid.ClearEnviroBlock(originIndex, 3, false);
			float spokeAngle = Util.RandomAngle();
			for (int j = 0; j < spokes; j++) {
				Vector3 endPoint = spokeOrigin + Util.PointOnCircle(3*8f, spokeAngle);
				int endIndex;
				g.GetIndexAtPoint(endPoint, out endIndex);
				g.PaintLine(originIndex, endIndex, 2, insideColorIdx);
				g.Paint(endIndex, 3, insideColorIdx);
				g.PaintLine(originIndex, endIndex, lineColorIdx);
				g.Paint(endIndex, 1, splotchColourIdx);
				navGrid.ClearLineEnviroBlock(originIndex, endIndex, 2, false);
				navGrid.ClearEnviroBlock(endIndex, 3, false);

				spokeAngle += (angleStep + UnityEngine.Random.Range(-angleStep*0.3f, angleStep*0.1f)) * Mathf.PI * 2f;
				if (UnityEngine.Random.value < 0.9) spawn_pts.Add(endPoint);
			}
			angle += (angleStep + UnityEngine.Random.Range(-angleStep*0.3f, angleStep*0.1f)) * Mathf.PI * 2f;

			if (UnityEngine.Random.value < 0.9) spawn_pts.Add(spokeOrigin);
		}
	}

	/// <summary>
	/// Carves a closed loop of six segments around the origin, with three short branches at every
	/// vertex.
	/// </summary>
	private void GenerateRing (ref List<Vector3> spawn_pts) {
		int segments = 6;
		float angleStep = 1f/segments;
		int radius = 18;
		float angle = Util.RandomAngle();
		Vector3 startPoint = Util.PointOnCircle(radius*4f, angle);
		int index;
		HexGrid g = visGrid;
		g.GetIndexAtPoint (startPoint, out index);

		int lastIndex = index;

		for (int i = 0; i < segments; i++) {
			angle += angleStep * Mathf.PI * 2f;
			// The integer Random.Range excludes its max, so the radius is 17 or 18, i.e. 68 or 72
			// units; on the last segment this value is discarded.
			Vector3 endPoint = Util.PointOnCircle ((radius + UnityEngine.Random.Range(-1, 1))*4f, angle);
			if (i == segments-1) { //Last segment wraps around
				endPoint = startPoint;
			}

			g.GetIndexAtPoint (endPoint, out index);
			g.PaintLine (lastIndex, index, 2, insideColorIdx);
			g.Paint(index, 3, insideColorIdx);
			g.PaintLine(lastIndex, index, lineColorIdx);
			g.Paint(index, 1, splotchColourIdx);
			navGrid.ClearLineEnviroBlock(lastIndex, index, 2, false);
			navGrid.ClearEnviroBlock(index, 3, false);

			float sideAngle = Util.RandomAngle();
			int sideSegments = 3;
			float sideAngleStep = 1f/sideSegments;
			for (int j = 0; j < sideSegments; j++) {
				Vector3 sidePoint = endPoint + Util.PointOnCircle(3 * 8f, sideAngle);
				int sideIndex;
				g.GetIndexAtPoint(sidePoint, out sideIndex);
				g.PaintLine(index, sideIndex, 2, insideColorIdx);
				g.Paint(sideIndex, 3, insideColorIdx);
				g.PaintLine(index, sideIndex, lineColorIdx);
				g.Paint(sideIndex, 1, splotchColourIdx);
				navGrid.ClearLineEnviroBlock(index, sideIndex, 2, false);
				navGrid.ClearEnviroBlock(sideIndex, 3, false);
				
				sideAngle += (sideAngleStep + UnityEngine.Random.Range(-sideAngleStep*0.3f, sideAngleStep*0.1f)) * Mathf.PI * 2f;
				if (UnityEngine.Random.value < 0.9) spawn_pts.Add(sidePoint);
			}

			// The start point is never added on its own; it can enter only as the last vertex,
			// which equals it.
			if (UnityEngine.Random.value < 0.9) spawn_pts.Add(endPoint);
			lastIndex = index;
		}
	}

	/// <summary>
	/// Carves a zigzag path from (-100,0,-80) to (100,0,80) with three branches at each inner
	/// point.
	/// </summary>
	private void GenerateCorridor (ref List<Vector3> spawn_pts) {
		// 6 or 7 segments since the max is exclusive; the array holds segments + 1 points
		// including both ends.
		int segments = UnityEngine.Random.Range(6, 8);
		Vector3[] corridorPoints = new Vector3[segments+1];
		Vector3 startPoint = new Vector3(-100f, 0f, -80f);
		Vector3 endPoint = new Vector3(100f, 0f, 80f);
		corridorPoints[0] = startPoint;
		corridorPoints[segments] = endPoint;
		for (int i = 1; i < segments; i++) {
			corridorPoints[i] = Vector3.Lerp(startPoint, endPoint, (float)i/segments);
			// 4, 5 or 6 times 4: a bend of 16, 20 or 24 units.
			float radius = UnityEngine.Random.Range(4, 7) * 4f;
			// Alternates between -π/4 radians and 3π/4 radians, so the two bends are exact opposites.
			corridorPoints[i] += Util.PointOnCircle(radius, (i%2==0 ? -Mathf.PI/4 : (Mathf.PI/4)*3)); //Bend along the way
		}

		HexGrid g = visGrid;
		int index;
		g.GetIndexAtPoint(startPoint, out index);
		g.Paint(index, 3, insideColorIdx);
		g.Paint(index, 1, splotchColourIdx);
		navGrid.ClearEnviroBlock(index, 3, false);

		if (UnityEngine.Random.value < 0.9) spawn_pts.Add(corridorPoints[0]);

		// Inside this loop index holds the previous point and thisIndex the new one; the branch
		// loop below reuses index for each branch end.
		for (int i = 0; i < segments; i++) {
			Vector3 lastPoint = corridorPoints[i];
			g.GetIndexAtPoint(lastPoint, out index);
			Vector3 thisPoint = corridorPoints[i+1];
			int thisIndex;
			g.GetIndexAtPoint(thisPoint, out thisIndex);
			g.PaintLine(index, thisIndex, 2, insideColorIdx);

			g.Paint(thisIndex, 3, insideColorIdx);
			g.PaintLine(index, thisIndex, lineColorIdx);
			g.Paint(thisIndex, 1, splotchColourIdx);
			navGrid.ClearLineEnviroBlock(index, thisIndex, 2, false);
			navGrid.ClearEnviroBlock(thisIndex, 3, false);

			if (i < segments-1) { //Don't add branches at the end
				float sideAngle = Util.RandomAngle();
				int sideSegments = 3;
				float sideAngleStep = 1f/sideSegments;
				for (int j = 0; j < sideSegments; j++) {
					Vector3 sidePoint = thisPoint + Util.PointOnCircle(3 * 8f, sideAngle);
					g.GetIndexAtPoint(sidePoint, out index);
					g.PaintLine(thisIndex, index, 2, insideColorIdx);
					g.Paint(index, 3, insideColorIdx);
					g.PaintLine(thisIndex, index, lineColorIdx);
					g.Paint(index, 1, splotchColourIdx);
					navGrid.ClearLineEnviroBlock(thisIndex, index, 2, false);
					navGrid.ClearEnviroBlock(index, 3, false);
					
					sideAngle += (sideAngleStep + UnityEngine.Random.Range(-sideAngleStep*0.3f, sideAngleStep*0.1f)) * Mathf.PI * 2f;

					if (UnityEngine.Random.value < 0.9) spawn_pts.Add(sidePoint);
				}
			}

			if (UnityEngine.Random.value < 0.9) spawn_pts.Add(thisPoint);
		}
	}

	//Kind of "noisy" open room...
	private void GenerateOpen(ref List<Vector3> spawn_pts) {
		// Lays out a 5 by 5 lattice spanning -70 to 70 on both axes, 35 units apart before wiggle,
		// paints a blob at each point and links neighbours.
		int GridSizeX = 5;
		int GridSizeZ = 5;
		float XRange = 70;
		float ZRange = 70;
		float XWiggle = 12;
		float ZWiggle = 8;

		Vector3[] corePoints = new Vector3[GridSizeX * GridSizeZ];
		for (int z = 0; z < GridSizeZ; z++) {
			float lerpZ = Mathf.Lerp(-ZRange, ZRange, z/(GridSizeZ-1f) );
			// wiggleX is drawn once per row, so all five points in a row share one x shift;
			// wiggleZ is drawn per point.
			float wiggleX = UnityEngine.Random.Range( -XWiggle, XWiggle );
			for (int x = 0; x < GridSizeX; x++) {
				float lerpX = Mathf.Lerp(-XRange, XRange, x/(GridSizeX-1f) );
				float wiggleZ = UnityEngine.Random.Range( -ZWiggle, ZWiggle );
				// The row stride is GridSizeZ, equal to GridSizeX here; z = 2, x = 3 gives index
				// 13.
				int index = z * GridSizeZ + x;
				corePoints[index] = new Vector3(lerpX + wiggleX, 0f, lerpZ + wiggleZ);
			}
		}

		//Add to spawn pts
		foreach (Vector3 point in corePoints) {
			int index;
			visGrid.GetIndexAtPoint(point, out index);
			// The radius is 4 or 5 since the int max is excluded, and the same radius is cleared.
			int radius = UnityEngine.Random.Range(4, 6);
			visGrid.Paint(index, radius, insideColorIdx);
			navGrid.ClearEnviroBlock(index, radius, false);
			if (UnityEngine.Random.value < 0.9) spawn_pts.Add(point);
		}

		//Get a few random non-diagonal paths between points
		HashSet<int> paired = new HashSet<int>();
		for (int z = 0; z < GridSizeZ; z++) {
			
			for (int x = 0; x < GridSizeX; x++) {
				int thisIndex = (z*GridSizeZ) + x;
				bool doX = false;
				bool doZ = false;
				bool doBoth = false;
				if (!paired.Contains(thisIndex)) {
					doBoth = UnityEngine.Random.value < 0.8;
					if (doBoth) {
						doX = UnityEngine.Random.value > 0.5;
						doZ = !doX;
					}
				}

				int index;
				visGrid.GetIndexAtPoint( corePoints[thisIndex], out index );
				int nextZIndex = ((z+1) * GridSizeZ) + x;
				// For x = 4 this index is the next row's first point, so that point can be marked
				// paired though no X link reaches it.
				int nextXIndex = ((z) * GridSizeZ) + x + 1;

				if (doBoth) {
					paired.Add(nextZIndex);
					paired.Add(nextXIndex);
				}
					
				//Link with next column, offset rows by one
				if (z < GridSizeZ - 1 && !doX) {
					int destIndex;
					visGrid.GetIndexAtPoint( corePoints[nextZIndex], out destIndex );
					// 2 or 3 wide on visGrid, while navGrid always clears width 2.
					int radius = UnityEngine.Random.Range(2, 4);
					visGrid.PaintLine(index, destIndex, radius, insideColorIdx);
					visGrid.PaintLine(index, destIndex, lineColorIdx);
					navGrid.ClearLineEnviroBlock(index, destIndex, 2, false);
				}

				//Link with next row
				if (x < GridSizeX - 1 && !doZ) {
					int destIndex;
					visGrid.GetIndexAtPoint( corePoints[nextXIndex], out destIndex );
					int radius = UnityEngine.Random.Range(2, 4);
					visGrid.PaintLine(index, destIndex, radius, insideColorIdx);
					visGrid.PaintLine(index, destIndex, lineColorIdx);
					navGrid.ClearLineEnviroBlock(index, destIndex, 2, false);
				}
			}
		}

		//Paint the centers
		foreach (Vector3 point in corePoints) {
			int index;
			visGrid.GetIndexAtPoint(point, out index);
			int radius = UnityEngine.Random.Range(1, 3);
			visGrid.Paint(index, radius, splotchColourIdx);
		}
	}

	/// <summary>
	/// Needs Game.Instance to hold the current planet and biome data and PlayerController.Instance
	/// to exist; nothing here destroys objects spawned by an earlier call.
	/// </summary>
	public void GenerateLevel() {
		SavedGame.Planet planet = Game.Instance.currentPlanet;
		BiomeData.Biome biomeData = Game.Instance.currentPlanetBiomeData;
		Log.Format("GenerateLevel {0} {1} {2} {3}", planet.name, planet.level, planet.layout, biomeData.id);

		Vector3 min_point = Vector3.zero;
		Vector3 max_point = Vector3.zero;

		uint ambient = biomeData.ambient_color;
		uint fog = biomeData.fog_color;
		string levelTypeKey = planet.biome.ToString();

		// A boss planet swaps only ambient, fog and lighting to the "boss" entry; props, tiles,
		// walls and decor still come from the planet's own biome.
		if (planet.boss) {
			BiomeData.Biome bossData = Game.BiomeData.Biomes["boss"];
			ambient = bossData.ambient_color;
			fog = bossData.fog_color;
			levelTypeKey = "Boss";
		}

		RenderSettings.ambientLight = Util.ColorFromUInt32(ambient);
		PlayerController.Instance.Camera.GetComponent<FogOfWar>().colour = Util.ColorFromUInt32(fog);

		// A boss planet loads Lighting/BossLighting; otherwise the biome enum's name fills the
		// gap.
		string prefabPath = string.Format("Lighting/{0}Lighting", levelTypeKey);
		Instantiate(Resources.Load<GameObject>(prefabPath), DynamicParent.World);

		GameObject denPrefab = Resources.Load<GameObject>(biomeData.props["den"]);
		GameObject orePrefab = Resources.Load<GameObject>(biomeData.props["ore_resource"]);
		GameObject crystalPrefab = Resources.Load<GameObject>(biomeData.props["crystal_resource"]);
		GameObject podPrefab = Resources.Load<GameObject>(biomeData.props["pod"]);

		// Spawn all planet fx specified in BiomeData, if not on low quality
		if (QualitySettings.GetQualityLevel() > 0 && biomeData.spawn != null) { 
			foreach (var spawn in biomeData.spawn) {
				Debug.Log("Spawn: " + spawn);
				Instantiate(Resources.Load<GameObject>(spawn), DynamicParent.World);
			}
		}

		visGrid.SetTileDefs(biomeData.tiles);

		// Everything starts as wall, with navGrid fully blocked, and the layout step then carves
		// open areas, so this must come before it.
		visGrid.Clear(outsideColorIdx, wallColorIdx);

		visGrid.SetEnableWalls(true);
		navGrid.FillEnviroBlock(true);
		
		List<Vector3> spawn_pts = new List<Vector3>();
		// A layout not matched here carves nothing and leaves spawn_pts empty, so no node gets
		// placed.
		switch (planet.layout) {
			case SavedGame.Layout.HubAndSpoke: GenerateHubAndSpoke(ref spawn_pts); break;
			case SavedGame.Layout.Ring: GenerateRing(ref spawn_pts); break; 
			case SavedGame.Layout.Corridor: GenerateCorridor(ref spawn_pts); break; 
			case SavedGame.Layout.Open: GenerateOpen(ref spawn_pts); break; 
		}

		List<NodeType> nodes = new List<NodeType>();
		// The ship is first in the list, but its position is random because spawn_pts is shuffled
		// before assignment.
		nodes.Add(NodeType.Ship);
		int dens = planet.level;
		if (planet.hostile) dens++;
		for (int i = 0; i < dens; i++) {
			nodes.Add(NodeType.Den);
		}
		int ores = UnityEngine.Random.Range(2, 5);
		for (int i = 0; i < ores; i++) {
			nodes.Add(NodeType.Ore);
		}
		// Level 2 gives range 150, baseYield (150*3)/4 = 112 shared among the ores, and
		// yieldRandomRange 37, which later sets the ore pickup count.
		int range = planet.level * 75;
		int baseYield = range * 3/4;
		int yieldRandomRange = range/4;
		int[] oreYields = DivvyUp(ores, baseYield);
		int crystals = UnityEngine.Random.Range(1, 4);
		for (int i = 0; i < crystals; i++) {
			nodes.Add(NodeType.Crystal);
		}
		// Level 2 gives crystalRange 30, crystalYield 22 and crystalYieldRandomRange 7.
		int crystalRange = planet.level * 15;
		int crystalYield = crystalRange * 3/4;
		int crystalYieldRandomRange = crystalRange/4;
		int[] crystalYields = DivvyUp(crystals, crystalYield);
		for (int i = 0; i < planet.pods; i++) {
			nodes.Add(NodeType.Pod);
		}

		//Test Guards
		int guardCount = planet.level * 2;
		// Guards fill only spare spawn points, counted before the ship prunes nearby ones; the
		// other nodes are added regardless.
		for( int i = 0; (i < guardCount) && (nodes.Count < spawn_pts.Count); i++ ) {
			nodes.Add( NodeType.GuardCreep );
		}


		//Shuffle spawn points and clear
		Util.Shuffle(spawn_pts);

		int ptIdx = 0;
		int oreIdx = 0;
		int crIdx = 0;
		foreach (NodeType node in nodes) {
			if (ptIdx >= spawn_pts.Count) {
				Debug.Log("Ran out of spawn points!");
				break;
			}

			Vector3 ptPos = spawn_pts[ptIdx++];
			ptPos = visGrid.GetTileCenterFromPoint(ptPos);
			HexCell cell = navGrid.GetCellAtPoint(ptPos);

			switch (node) {
				case NodeType.Ship: {
					shipStartPos = ptPos;

					navGrid.StampDecorFootprint(cell, 2, true);

					// Only points not yet handed out are checked; a removal shifts the rest down,
					// so the index stays put. Dropping points within 10 hex steps of the ship can
					// leave later nodes without one.
					int lookAtPrefabSpawnPoint = ptIdx;
					while (lookAtPrefabSpawnPoint < spawn_pts.Count) { // Make sure spawn points are a minimum distance away
						var spawnPtCell = navGrid.GetCellAtPoint(spawn_pts[lookAtPrefabSpawnPoint]);
						if (navGrid.HexDistance(cell, spawnPtCell) < 10) {
							Debug.Log("Removing spawn point too close to ship.");
							spawn_pts.RemoveAt(lookAtPrefabSpawnPoint);
							continue;
						}
						else {
							lookAtPrefabSpawnPoint++;
						}
					}
					break;
				}
				case NodeType.Ore: {
					GameObject prefab = Instantiate(orePrefab, ptPos, Quaternion.identity, DynamicParent.World);
					// oreIdx advances once per Ore node, and there are ores of them, matching
					// oreYields' length.
					prefab.GetComponent<Resource>().startingSupply = oreYields[oreIdx];
					oreIdx++;
					navGrid.StampDecorFootprint(cell, 1, true);
					break;
				}
				case NodeType.Crystal: {
					GameObject prefab = Instantiate(crystalPrefab, ptPos, Quaternion.identity, DynamicParent.World);
					prefab.GetComponent<Resource>().startingSupply = crystalYields[crIdx];
					crIdx++;
					navGrid.StampDecorFootprint(cell, 1, true);
					break;
				}
				case NodeType.Den: {
					GameObject prefab = Instantiate(denPrefab, ptPos, Quaternion.identity, DynamicParent.World);
					// Random.Range(0, 5) gives 0 to 4, so the turn is 0, 60, 120, 180 or 240
					// degrees.
					prefab.transform.Rotate(new Vector3(0f,UnityEngine.Random.Range(0, 5) * 60f,0f));
					navGrid.StampDecorFootprint(cell, 2, true);
					break;
				}
				case NodeType.Pod: {
					GameObject prefab = Instantiate(podPrefab, ptPos, Quaternion.identity, DynamicParent.World);
					prefab.transform.Rotate(new Vector3(0f,UnityEngine.Random.Range(0, 5) * 60f,0f));
					navGrid.StampDecorFootprint(cell, 2, true);
					break;
				}
				case NodeType.GuardCreep: {
					SpawnController.Instance.SpawnGuard(ptPos);
					break;
				}
			}
		}

		//***Start Walls***
		// Loop through all the biome's wall defs and pick visgrid spots to add them
		// hasDecor denotes an existing decor, but also used to mark used wall spaces
		List<int> tempWallCells = new List<int>();
		
		// Wall definitions run last to first; cells claimed by an earlier pass are skipped by
		// later ones through hasDecor.
		for (int i = biomeData.walls.Count-1; i >= 0; i--) {
			
			//Find all spots fitting criteria
			BiomeData.WallDef wallDef = biomeData.walls[i];
			for (int k = 0; k < navGrid.Cells.Length; k++) {
				HexCell ce = navGrid.Cells[k];
				
				if (ce.enviroBlock && !ce.hasDecor && navGrid.CellBordersUnblocked(ce)) {
					tempWallCells.Add(k);
				}
			}

			//Randomize start order
			for (int k = tempWallCells.Count - 1; k > 0; k--) {
				// Fisher–Yates shuffle: each k swaps with a random m in 0..k.
				int m = UnityEngine.Random.Range(0, k+1);
				int tempIdx = tempWallCells[k];
				tempWallCells[k] = tempWallCells[m];
				tempWallCells[m] = tempIdx;
			}

			//Fill in some portion of these found fitting cells
			foreach (int k in tempWallCells) {
				HexCell ce = navGrid.Cells[k];
				HexCell visCe = visGrid.Cells[k];
				Vector3 cellCenter = navGrid.GetTileCenter(k);
				// Bounds grow over every candidate, decorated or not; both start at zero, so the
				// origin is always inside.
				min_point = Vector3.Min(min_point, cellCenter);
				max_point = Vector3.Max(max_point, cellCenter);
				
				// Repainted before the decor check, so this happens even for cells that get no
				// wall.
				visGrid.Paint(visCe, insideColorIdx);
				
				int rotation;
				
				// Skips cells claimed by a footprint stamped earlier in this loop.
				if (ce.hasDecor) continue;
				
				if (navGrid.FindClearFootprintRotation(ce, wallDef, out rotation)) { //Room and permission to add wall block
					string prefab;
					if (wallDef.prefab != null) {
						prefab = wallDef.prefab;
					}
					else {
						prefab = wallDef.prefabs[UnityEngine.Random.Range(0, wallDef.prefabs.Count)];
					}

					// TransformVector applies the grid's rotation and scale to the local position
					// but not its translation.
					GameObject wallObj = Instantiate(Resources.Load<GameObject>(prefab), navGrid.transform.TransformVector(ce.localPosition), Quaternion.identity, DynamicParent.World);
					if (rotation > 0) {
						// rotation counts 60-degree hex steps; rotation 2 turns the wall 120
						// degrees.
						wallObj.transform.Rotate(Vector3.up, rotation * 60f);
					}
					navGrid.StampDecorFootprint(ce, wallDef.footprint, rotation, true);
					
					if (wallDef.extend != null && wallDef.extend.Count > 0) {
						// The extend cells get the same rotation as the main footprint and are
						// both stamped as decor and marked as environment.
						navGrid.StampDecorFootprint(ce, wallDef.extend, rotation, true);
						navGrid.MarkEnviroFootprint( ce, wallDef.extend, rotation, true );
					}
				}
			}
			tempWallCells.Clear();
		}
		//***End Walls***

		//***Start walldistance***
		
		// Setting up making interesting noizey ground deformation near walls
		if (Game.Instance.WallDistanceEnabled) {

			// Breadth-first search from all seed cells at once; each frontier is one step further
			// from the walls than the last.
			List<int> currentFrontier = new List<int>(navGrid.Cells.Length);
			List<int> nextFrontier = new List<int>(navGrid.Cells.Length/4); //Rough guess

			for (int i = 0; i < navGrid.Cells.Length; i++) {
				HexCell ce = navGrid.Cells[i];
				
				if (ce.enviroBlock && navGrid.CellBordersUnblocked(ce)) {
					navGrid.Cells[i].walldistance = 0;
					currentFrontier.Add(i);
				}
			}

			List<int> neighbours = new List<int>(6);
			int curDistance = 0;

			while (currentFrontier.Count > 0) {
				foreach (int current in currentFrontier) {
					HexCell ce = navGrid.Cells[current];
					HexCell visCe = visGrid.Cells[current];

					ce.walldistance = curDistance;
					visCe.walldistance = curDistance;

					neighbours.Clear();
					navGrid.Neighbours(neighbours, current);

					// Neighbours are not checked for blocking, so distances also spread into
					// blocked interior cells.
					foreach (int neighbour in neighbours) {
						var neighCell = navGrid.Cells[neighbour];
						// A negative value means unvisited, so cells must start negative for the
						// search to spread. Setting 0 only marks the cell as queued; its real
						// distance is written when it is processed, e.g. a seed's neighbour gets 1
						// on the next pass.
						if (neighCell.walldistance < 0) {
							neighCell.walldistance = 0;
							nextFrontier.Add(neighbour);
						}
					}
				}
				currentFrontier.Clear();
				currentFrontier.AddRange(nextFrontier);
				nextFrontier.Clear();

				curDistance++;
			}
		}
		
		//***End walldistance***

		//***Start Floor Scatter***
		List<BiomeData.DecorDef> validDefs = new List<BiomeData.DecorDef>();
		
		for (int i = 0; i < navGrid.Cells.Length; i++) {
			HexCell ce = navGrid.Cells[i];
			
			if (!ce.enviroBlock && !ce.hasDecor && UnityEngine.Random.value < biomeData.decor_chance) {
				
				//Build a list of eligible decor entries
				foreach (BiomeData.DecorDef def in biomeData.decor) {
					// Entries without wall_distance, or all entries when the feature is off, are
					// eligible; otherwise the distance must fall in the inclusive range, e.g. [1,
					// 3] accepts 1, 2 and 3.
					if (def.wall_distance == null || !Game.Instance.WallDistanceEnabled) { //No restriction
						validDefs.Add(def);
					}
					else if (def.wall_distance.Count == 2 && ce.walldistance >= def.wall_distance[0] && ce.walldistance <= def.wall_distance[1]) {
						validDefs.Add(def);
					}
				}
				
				//Get total weight
				int totalWeight = 0;
				foreach (BiomeData.DecorDef def in validDefs) {
					totalWeight += def.weight;
				}

				// With weights 3 and 1 the total is 4: rolls 0–2 pick the first, 3 the second.
				// With no eligible entries Random.Range(0, 0) returns 0 and nothing is placed.
				int roll = UnityEngine.Random.Range(0, totalWeight);
				int cur = 0;
				foreach (BiomeData.DecorDef def in validDefs) {
					cur += def.weight;
					
					if (cur > roll ) {
						//Place and stop
						GameObject obj = Instantiate(Resources.Load<GameObject>(def.prefabs[UnityEngine.Random.Range(0, def.prefabs.Count)]), navGrid.transform.TransformVector(ce.localPosition), Quaternion.identity, DynamicParent.World);
						obj.transform.Rotate(Vector3.up, UnityEngine.Random.Range(0,360));
						
						if (def.scale_range != null && def.scale_range.Count == 2) {
							float scale = UnityEngine.Random.Range(def.scale_range[0], def.scale_range[1] );
							obj.transform.localScale = new Vector3(scale, scale, scale);
						}
						
						// Marks the cell so the pickup scatter below skips it.
						ce.hasDecor = true;
						break;
					}
				}
			}
			//Clean up for next loop
			validDefs.Clear();
		}
		//***End Floor Scatter***

		//***Begin TEMP OreResource Scatter***

		List<HexCell> tempCells = new List<HexCell>();

		//build valid spawn options
		for (int i = 0; i < navGrid.Cells.Length; i++) {
			HexCell ce = navGrid.Cells[i];

			if (!ce.enviroBlock && !ce.hasDecor ) {
				tempCells.Add(ce);
			}
		}

		GameObject oreTestPrefab = Resources.Load<GameObject>("Pickups/OrePickup");
		GameObject crystalTestPrefab = Resources.Load<GameObject>("Pickups/CrystalPickup");

		// Each pick is removed, so no cell gets two pickups; at level 2 this places 37 ore and
		// then 7 crystal pickups, fewer if cells run out.
		for (int i = 0; i < yieldRandomRange && tempCells.Count > 0; i++) {
			int roll = UnityEngine.Random.Range(0, tempCells.Count);
			HexCell ce = tempCells[roll];
			tempCells.RemoveAt(roll);

			//Place and stop
			 Instantiate(oreTestPrefab, navGrid.transform.TransformVector(ce.localPosition), Quaternion.identity, DynamicParent.World);
			ce.hasDecor = true;
		}

		for (int i = 0; i < crystalYieldRandomRange && tempCells.Count > 0; i++) {
			int roll = UnityEngine.Random.Range(0, tempCells.Count);
			HexCell ce = tempCells[roll];
			tempCells.RemoveAt(roll);

			//Place and stop
			 Instantiate(crystalTestPrefab, navGrid.transform.TransformVector(ce.localPosition), Quaternion.identity, DynamicParent.World);
			ce.hasDecor = true;
		}

		//***End TEMP OreResource Scatter***

		//***Start Wall Colliders***
		for (int m = biomeData.walls.Count-1; m >= 0; m--) {
			for (int i = 0; i < navGrid.Cells.Length; i++) {
				HexCell ce = navGrid.Cells[i];
				
				// Uses the same test as the wall candidates and walldistance seeds to choose where
				// colliders go.
				if (ce.enviroBlock && navGrid.CellBordersUnblocked(ce)) {
					Instantiate(wallCollider, navGrid.transform.TransformVector(ce.localPosition), Quaternion.identity, DynamicParent.World);
				}
			}
		}
		//***End Wall Colliders***

		//***Start Floorceil Wall Gaps***

		//Raise un-wall blocked
		for (int i = 0; i < navGrid.Cells.Length; i++) {
			HexCell ce = navGrid.Cells[i];
			// Blocked cells with no wall footprint on them are raised to the biome's plateau
			// height on visGrid.
			if (ce.enviroBlock && !ce.hasDecor ) {
				visGrid.Cells[i].height = biomeData.plateau_height;
			}
		}

		//Reveal unobstructed wallgaps
		for (int i = 0; i < visGrid.Cells.Length; i++) {
			HexCell ce = visGrid.Cells[i];
			
			// Raised means above 1.0 and low means below 1.0; a cell at exactly 1.0 is neither.
			if (ce.height > 1.0f) {
				for (int j = 0; j < 6; j++) {
					int neighIdx = visGrid.GetNeighbourIndex(i, j);
					if (neighIdx > -1) {
						HexCell neigh = visGrid.Cells[neighIdx];
						if (neigh.height < 1.0f) { //Should be no overhanging nav on neighbour
							// Bit j marks side j as facing a low neighbour, e.g. low neighbours on
							// sides 0 and 3 give wallmask 1 | 8 = 9.
							ce.wallmask |= (1 << j);
						}
					}
				}
			}
		}

		//***End Floorceil Wall Gaps***

		//***Vis Refresh & Finish***
		visGrid.Refresh();
		navGrid.Refresh();
		// Runs after every blocking change, so the fog grid gets the final walls and carved areas.
		fogGrid.CopyEnviroBlock(navGrid);

		PlayerController.Instance.CameraController.MinTarget = min_point;
		PlayerController.Instance.CameraController.MaxTarget = max_point;
		//***End Vis Refresh & Finish***
	}
}
