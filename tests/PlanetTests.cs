using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 8, 11 and 12: level generation in the Planet scene, the camera and the fog.
/// </summary>
public class PlanetTests : Host
{
    /// <summary>Lands on a planet of that layout and biome, as a visit does, and runs the first frame.</summary>
    static SavedGame.Planet Land(SavedGame.Layout layout, SavedGame.Biome biome, int level = 2)
    {
        SavedGame.Planet planet = Game.Instance.gameData.planets[0];
        planet.layout = layout;
        planet.biome = biome;
        planet.level = level;
        planet.hostile = false;
        Game.Instance.currentPlanet = planet;
        UnityHost.LoadScene("Planet");
        UnityHost.Step();
        return planet;
    }

    static HexGrid NavGrid { get { return MapController.Instance.GroundGrid; } }

    static HexCell CellOf(Component c)
    {
        return NavGrid.GetCellAtPoint(c.transform.position);
    }

    [Theory]
    [InlineData(SavedGame.Layout.HubAndSpoke, SavedGame.Biome.Desert)]
    [InlineData(SavedGame.Layout.Ring, SavedGame.Biome.Ice)]
    [InlineData(SavedGame.Layout.Corridor, SavedGame.Biome.Forest)]
    [InlineData(SavedGame.Layout.Open, SavedGame.Biome.Desert)]
    public void EachLayoutGeneratesALevel(SavedGame.Layout layout, SavedGame.Biome biome)
    {
        Land(layout, biome);
        Assert.Contains(string.Format("GenerateLevel {0} 2 {1} {2}", Game.Instance.currentPlanet.name, layout, biome.ToString().ToLower()), log);

        Ship ship = Object.FindObjectOfType<Ship>();
        HexCell shipCell = CellOf(ship);
        Assert.False(shipCell.enviroBlock);
        Assert.Equal(2, Object.FindObjectsOfType<AgentController>().Length);

        // Two dens on a level 2 planet, at least ten cells from the ship like every node.
        Transform[] dens = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Den(Clone)").ToArray();
        Resource[] nodes = Object.FindObjectsOfType<Resource>();
        Assert.True(dens.Length == 2 || log.Contains("Ran out of spawn points!"));
        Assert.InRange(nodes.Count(n => n.type == Resource.Type.ore), log.Contains("Ran out of spawn points!") ? 1 : 2, 4);
        Assert.Contains(nodes, n => n.type == Resource.Type.crystal);
        Assert.All(dens.Cast<Component>().Concat(nodes), n => Assert.True(NavGrid.HexDistance(shipCell, CellOf(n)) >= 10));

        // Walls stand on blocked cells at the edge of the open ground (a later wall's extension
        // may have blocked the open cell beside one).
        Transform[] walls = Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith(biome + "Rock") || t.name.StartsWith(biome + "Cliff") || t.name.StartsWith(biome + "Spire")).ToArray();
        Assert.NotEmpty(walls);
        Assert.All(walls, w => Assert.True(CellOf(w).enviroBlock && CellOf(w).walldistance <= 1));

        // Wall distance grows by one a step away from the walls.
        List<int> neighbours = new List<int>();
        for (int i = 0; i < NavGrid.Cells.Length; i++)
        {
            HexCell cell = NavGrid.Cells[i];
            if (cell.walldistance <= 0) continue;
            neighbours.Clear();
            NavGrid.Neighbours(neighbours, i);
            Assert.Equal(cell.walldistance - 1, neighbours.Min(n => NavGrid.Cells[n].walldistance));
        }
        Assert.Contains(NavGrid.Cells, c => c.walldistance > 2);

        // Raised plateaus, wall sides and the fog's copy of the blocking.
        HexGrid visGrid = Object.FindObjectOfType<LevelGenerator>().visGrid;
        Assert.Contains(visGrid.Cells, c => c.height > 1f && c.wallmask != 0);
        Assert.Equal(NavGrid.Cells.Select(c => c.enviroBlock), MapController.Instance.FoWGrid.Cells.Select(c => c.enviroBlock));

        // The camera can't be sent past the walls.
        CameraController camera = PlayerController.Instance.CameraController;
        camera.target = new Vector3(1000f, 0f, 1000f);
        UnityHost.Step();
        Assert.True(camera.target.x < 200f && camera.target.z < 200f);
    }

    [Fact]
    public void OreIsShared()
    {
        Land(SavedGame.Layout.HubAndSpoke, SavedGame.Biome.Ice, 3);
        MethodInfo divvy = typeof(LevelGenerator).GetMethod("DivvyUp", BindingFlags.NonPublic | BindingFlags.Instance);
        LevelGenerator generator = Object.FindObjectOfType<LevelGenerator>();
        int[] parts = (int[])divvy.Invoke(generator, new object[] { 4, 168 });
        Assert.Equal(168, parts.Sum());
        Assert.All(parts, p => Assert.True(p >= 1));
        Assert.Equal(new[] { 1, 1, 1 }, (int[])divvy.Invoke(generator, new object[] { 3, 2 }));

        // Loose pickups take a quarter of the level's ore: 56 of 225 on level 3.
        Assert.Equal(56, Object.FindObjectsOfType<Transform>().Count(t => t.name == "OrePickup(Clone)"));
        Assert.Equal(11, Object.FindObjectsOfType<Transform>().Count(t => t.name == "CrystalPickup(Clone)"));
    }

    [Fact]
    public void CameraPansZoomsAndFollows()
    {
        Land(SavedGame.Layout.Open, SavedGame.Biome.Forest);
        CameraController camera = PlayerController.Instance.CameraController;
        Vector3 start = camera.target;
        Vector3 position = camera.transform.position;

        Input("key CameraX 1", "key CameraY 1");
        Assert.True(camera.target.x > start.x && camera.target.z > start.z);
        Input("wait 1");
        Assert.True(camera.transform.position.x > position.x);

        // Zooming in brings the camera closer to its target.
        float distance = (camera.transform.position - camera.target).magnitude;
        Input("key ZoomIn", "wait 1");
        Assert.True((camera.transform.position - camera.target).magnitude < distance);

        // The mouse at the screen's left edge pans left.
        Vector3 before = camera.target;
        Input("mouse 2 300", "wait 0.1", "mouse 600 300");
        Assert.True(camera.target.x < before.x);

        // A drag moves the target by the ground distance dragged.
        before = camera.target;
        Input("hold DragPan", "wait 0.05", "mouse 500 300", "wait 0.05", "release DragPan", "wait 0.05");
        Assert.True(camera.target.x > before.x);

        // Following keeps the camera on the followed unit.
        Unit unit = PlayerController.Instance.Agents[0].Unit;
        PlayerController.Instance.Selected.Add(unit);
        Input("key CamFollow", "wait 0.1");
        Assert.Equal(unit.transform.position.x, camera.target.x, 3);
        Assert.Equal(0f, camera.target.y);

        camera.Shake(5f);
        camera.target = unit.transform.position;
        camera.WarpToTarget();
        Vector3 warped = camera.transform.position;
        Input("wait 0.1");
        Assert.NotEqual(warped, camera.transform.position);
    }

    [Fact]
    public void FogLiftsAroundTheCrewUpToTheWalls()
    {
        Land(SavedGame.Layout.Ring, SavedGame.Biome.Desert);
        HexGrid fog = MapController.Instance.FoWGrid;
        AgentController agent = PlayerController.Instance.Agents[0];
        Input("wait 0.1");
        Assert.True(fog.IsRevealedAtPosition(agent.transform.position));

        // The fog effect takes the biome's colour, and newly seen cells add threat.
        Assert.Equal(Util.ColorFromUInt32(Game.Instance.currentPlanetBiomeData.fog_color), PlayerController.Instance.Camera.GetComponent<FogOfWar>().colour);
        float threat = SpawnController.Instance.Threat;
        int hidden = System.Array.FindIndex(NavGrid.Cells, c => !c.enviroBlock && c.walldistance > 2 && !fog.IsRevealedAtPosition(NavGrid.transform.TransformVector(c.localPosition)));
        agent.Warp(NavGrid.GetTileCenter(hidden));
        Input("wait 0.1");
        Assert.True(SpawnController.Instance.Threat > threat);

        // A revealer cut off by walls: only its own cell shows, and the walls stay hidden.
        int index;
        fog.GetIndexAtPoint(agent.transform.position, out index);
        fog.ClearReveal(false);
        List<int> neighbours = new List<int>();
        fog.Neighbours(neighbours, index);
        foreach (int n in neighbours) fog.Cells[n].enviroBlock = true;
        agent.GetComponent<FoWRevealer>().Refresh();
        Assert.True(fog.IsRevealed(index));
        Assert.All(neighbours, n => Assert.False(fog.IsRevealed(n)));
    }
}
