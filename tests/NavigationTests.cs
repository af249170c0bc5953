/*
 * Runs pathfinding against a bare nav grid built in the constructor, then drives a crew member in
 * the Planet scene. The grid checks address cells by column and row through At and block cells as
 * needed. They call FindPath through Find with the chosen options and inspect the result's points,
 * validity and log lines. AgentTests checks movement over time: walking, direct drive and warping.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 10: pathfinding on a nav grid, and agents driven along their paths.
/// </summary>
public class NavigationTests : Host
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own grid and its changes to cells
    /// do not leak into the others.
    /// </summary>
    readonly HexGrid grid;
    readonly Pathfinder pathfinder;

    /// <summary>
    /// Cells per row on the built grid. At uses it to turn column and row into an index, so (4, 10)
    /// is cell 4 + 10 * 32 = 324.
    /// </summary>
    const int Columns = 32;

    public NavigationTests()
    {
        // Locals carry the results out of the build callback, because C# does not allow readonly
        // fields to be assigned inside a lambda.
        HexGrid built = null;
        Pathfinder finder = null;
        UnityHost.Build(() =>
        {
            built = Scenes.Grid("NavGrid", 2, 2);
            finder = new GameObject("Pathfinder").AddComponent<Pathfinder>();
            // The private navGrid field is set through reflection so the pathfinder searches this
            // grid.
            typeof(Pathfinder).GetField("navGrid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(finder, built);
        });
        grid = built;
        pathfinder = finder;
        // Every cell starts 5 from the nearest wall, so wall-distance limits never block a path
        // unless a test lowers them.
        foreach (HexCell cell in grid.Cells) cell.walldistance = 5;
    }

    Vector3 At(int x, int z)
    {
        return grid.GetTileCenter(x + z * Columns);
    }

    /// <summary>
    /// Builds an empty Path and fills it with FindPath. Only allow_nearest and skip_simplify are
    /// set; the other options keep their defaults.
    /// </summary>
    Pathfinder.Path Find(Vector3 from, Vector3 to, bool nearest = false, bool skipSimplify = false)
    {
        Pathfinder.Path path = new Pathfinder.Path();
        pathfinder.FindPath(path, from, to, new Pathfinder.PathParams { allow_nearest = nearest, skip_simplify = skipSimplify });
        return path;
    }

    [Fact]
    public void OpenGroundGivesAStraightPath()
    {
        Pathfinder.Path path = Find(At(4, 10), At(14, 10));
        Assert.Equal(new[] { At(4, 10), At(14, 10) }, path.points);

        // Unsimplified, the path keeps the start position and a point for every cell on the way.
        Pathfinder.Path full = Find(At(4, 10), At(14, 10), skipSimplify: true);
        // Unsimplified, the points are the start followed by cells 4 to 14, eleven cells. Index k
        // holds cell 3 + k, so index 10 is cell 13.
        Assert.Equal(12, full.points.Count);
        Assert.Equal(At(13, 10), full.points[10]);

        // Start and goal in one cell still make a path of two points.
        Assert.Equal(2, Find(At(4, 10), At(4, 10) + new Vector3(0.2f, 0f, 0f)).points.Count);
    }

    [Fact]
    public void PathsGoAroundWalls()
    {
        // Column 9 is blocked from row 4 through row 16, a wall across the straight line at row
        // 10.
        for (int z = 4; z < 17; z++) grid.GetCell(9 + z * Columns).enviroBlock = true;
        Pathfinder.Path path = Find(At(4, 10), At(14, 10));

        Assert.True(path.IsValid);
        Assert.True(path.points.Count > 2);
        Assert.Equal(At(14, 10), path.end);
        // Each consecutive pair of points must have a clear straight line between them.
        for (int i = 0; i + 1 < path.points.Count; i++)
        {
            Assert.True(grid.IsPathClear(path.points[i], path.points[i + 1], new Pathfinder.PathParams()));
        }
    }

    [Fact]
    public void AnUnreachableGoalFailsOrEndsNearest()
    {
        int goal = 20 + 10 * Columns;
        System.Collections.Generic.List<int> ring = new System.Collections.Generic.List<int>();
        grid.Neighbours(ring, goal);
        // Blocking the six neighbours of the goal closes every way in while leaving the goal cell
        // itself open.
        foreach (int i in ring) grid.GetCell(i).navBlocked = true;

        Assert.False(Find(At(4, 10), At(20, 10)).IsValid);
        Assert.Contains(log, l => l.StartsWith("PATH FAILED"));

        Pathfinder.Path nearest = Find(At(4, 10), At(20, 10), nearest: true);
        Assert.True(nearest.IsValid);
        // The path ends on the centre of the explored cell closest to the goal.
        Assert.Equal(2, grid.HexDistance(grid.GetCell(goal), grid.GetCellAtPoint(nearest.end)));
        Assert.Equal(grid.GetTileCenterFromPoint(nearest.end), nearest.end);
    }

    [Fact]
    public void APathLeavesACellCloseToWalls()
    {
        // The start cell has wall distance 0 and its ring has 1, both under the minimum of 2. A
        // valid path shows the start's surroundings are not held to the limit.
        grid.GetCell(4 + 10 * Columns).walldistance = 0;
        System.Collections.Generic.List<int> ring = new System.Collections.Generic.List<int>();
        grid.Neighbours(ring, 4 + 10 * Columns);
        foreach (int i in ring) grid.GetCell(i).walldistance = 1;

        Pathfinder.Path path = new Pathfinder.Path();
        pathfinder.FindPath(path, At(4, 10), At(14, 10), new Pathfinder.PathParams { min_wall_distance = 2 });
        Assert.True(path.IsValid);
    }

    [Fact]
    public void APointOffTheGridHasNoPath()
    {
        // A goal far off the grid gives an invalid path even when ending at the nearest point is
        // allowed.
        Assert.False(Find(At(4, 10), new Vector3(900f, 0f, 0f), nearest: true).IsValid);
        Assert.Contains(log, l => l.StartsWith("PATH INVALID"));
    }
}

/// <summary>
/// Job 10 in the Planet scene: a crew member walks to its destination, drives directly and warps.
/// </summary>
public class AgentTests : Host
{
    [Fact]
    public void AnAgentWalksToItsDestinationAndStops()
    {
        SavedGame.Planet planet = Game.Instance.gameData.planets[0];
        planet.layout = SavedGame.Layout.Open;
        Game.Instance.currentPlanet = planet;
        UnityHost.LoadScene("Planet");
        Input("wait 0.2");

        AgentController agent = PlayerController.Instance.Agents[0];
        HexGridAgent nav = agent.GetComponent<HexGridAgent>();
        HexGrid grid = MapController.Instance.GroundGrid;
        // The target is the unblocked tile centre closest to a point 6 units along x.
        Vector3 target = grid.GetClosestUnblockedTileCenter(agent.transform.position + new Vector3(6f, 0f, 0f), agent.transform.position, 4);

        agent.SetDestination(target);
        Assert.True(nav.hasPath);
        Input("wait 0.3");
        Assert.True(agent.Moving);
        // Mid-walk, the velocity's size equals the agent's speed and it points toward the target.
        Assert.Equal(nav.speed, nav.velocity.magnitude, 3);
        Assert.True(Vector3.Dot(nav.velocity, target - agent.transform.position) > 0f);
        Input("wait 5");
        Assert.False(nav.hasPath);
        Assert.False(agent.Moving);
        Assert.True((agent.transform.position - target).magnitude < 1f);
        // Arrival clears the path and stops Moving, leaving the agent within 1 unit of the target
        // at height 0.
        Assert.Equal(0f, agent.transform.position.y);

        // Driven directly, it moves along the drive and drops its path.
        Vector3 before = agent.transform.position;
        // A drive of (0, 1) moves the agent toward +z.
        agent.SetDirectDrive(new Vector2(0f, 1f));
        Input("wait 0.5");
        agent.ClearDirectDrive();
        Assert.True(agent.transform.position.z > before.z);

        // Warp places the agent exactly on the target.
        agent.Warp(target);
        Assert.Equal(target, agent.transform.position);
    }
}
