using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 9: the hex grid, built as a scene object the way the start builds one.
/// </summary>
public class HexGridTests : Host
{
    readonly HexGrid grid;

    // 2 by 2 chunks of 16 by 16 cells: 32 columns and 32 rows, centred on the origin.
    const int Columns = 32;

    public HexGridTests()
    {
        HexGrid built = null;
        UnityHost.Build(() => built = Scenes.Grid("Grid", 2, 2));
        grid = built;
    }

    static int Index(int x, int z)
    {
        return x + z * Columns;
    }

    [Fact]
    public void PointsFindTheirCellAndBack()
    {
        foreach (int i in new[] { 0, Index(5, 3), Index(16, 16), Index(31, 31) })
        {
            Vector3 centre = grid.GetTileCenter(i);
            Assert.Same(grid.GetCell(i), grid.GetCellAtPoint(centre));
            Assert.Same(grid.GetCell(i), grid.GetCellAtPoint(centre + new Vector3(0.9f, 0f, 0.9f)));
        }

        // The grid is centred: the middle cell sits at the origin.
        Assert.Same(grid.GetCell(Index(16, 16)), grid.GetCellAtPoint(Vector3.zero));

        // A scaled and turned grid still finds the cell under its tile centre.
        grid.transform.localScale = new Vector3(2f, 1f, 2f);
        grid.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
        Assert.Same(grid.GetCell(Index(5, 3)), grid.GetCellAtPoint(grid.GetTileCenter(Index(5, 3))));

        int index;
        Assert.False(grid.GetIndexAtPoint(new Vector3(500f, 0f, 0f), out index));
        Assert.Null(grid.GetCellAtPoint(new Vector3(0f, 0f, -500f)));
    }

    [Fact]
    public void CoordinatesAndIndexesAgree()
    {
        foreach (int i in new[] { 0, Index(1, 1), Index(7, 4), Index(31, 31) })
        {
            HexCoordinates c = grid.GetCell(i).coordinates;
            int idx;
            Assert.True(grid.GetIndexFromCoordinate(c.X, c.Y, c.Z, out idx));
            Assert.Equal(i, idx);
            Assert.Same(grid.GetCell(i), grid.GetCellAtCoordinate(c.X, c.Y, c.Z));

            int x, z;
            HexCoordinates.ToSquareGrid(c, out x, out z);
            Assert.Equal(i, Index(x, z));
        }

        int none;
        Assert.False(grid.GetIndexFromCoordinate(-1, 1, 0, out none));
        Assert.Equal(0, none);
        Assert.Null(grid.GetCellAtCoordinate(0, -Columns, Columns));
    }

    [Fact]
    public void PaintColoursTheSpiral()
    {
        int centre = Index(10, 10);
        grid.Paint(centre, 2, Color.red);

        HexCell[] red = grid.Cells.Where(c => c.color == Color.red).ToArray();
        Assert.Equal(19, red.Length);
        Assert.All(red, c => Assert.True(grid.HexDistance(grid.GetCell(centre), c) <= 2));

        // Cut by the edge of the grid, the spiral paints only the cells that exist.
        grid.Paint(0, 1, Color.blue);
        Assert.Equal(3, grid.Cells.Count(c => c.color == Color.blue));
    }

    [Fact]
    public void EnviroBlockStopsLineOfSight()
    {
        Vector3 from = grid.GetTileCenter(Index(4, 8));
        Vector3 to = grid.GetTileCenter(Index(10, 8));
        Assert.True(grid.HasLOS(from, to));

        grid.GetCell(Index(7, 8)).enviroBlock = true;
        Assert.False(grid.HasLOS(from, to));

        // Off the grid there is no sight.
        Assert.False(grid.HasLOS(from, new Vector3(500f, 0f, 0f)));
    }

    [Fact]
    public void LOSRevealCountsNewCellsAndStopsAtWalls()
    {
        int centre = Index(16, 16);

        // In the open every cell within the radius is revealed once.
        Assert.Equal(37, grid.LOSReveal(centre, 3));
        Assert.Equal(0, grid.LOSReveal(centre, 3));
        Assert.True(grid.IsRevealed(centre));

        grid.ClearReveal(false);
        Assert.False(grid.IsRevealed(centre));

        int wall = grid.GetNeighbourIndex(centre, 0);
        grid.GetCell(wall).enviroBlock = true;

        int hidden = grid.LOSReveal(centre, 3);
        Assert.True(hidden < 37);
        Assert.False(grid.IsRevealed(wall));

        // An overflow of 1 also reveals the first blocking cell of each ray.
        grid.ClearReveal(false);
        int overflowed = grid.LOSReveal(centre, 3, 1);
        Assert.True(grid.IsRevealed(wall));
        Assert.True(overflowed > hidden);
    }

    [Fact]
    public void FootprintsFollowTheRotation()
    {
        int centre = Index(16, 16);
        HexCell cell = grid.GetCell(centre);
        grid.FillEnviroBlock(true);

        // Spiral position 1 at rotation 0, and the opposite neighbour at rotation 3.
        grid.MarkEnviroFootprint(cell, new List<int> { 1 }, 0, false);
        grid.MarkEnviroFootprint(cell, new List<int> { 1 }, 3, false);
        int[] opened = Enumerable.Range(0, 6).Where(d => !grid.GetCell(grid.GetNeighbourIndex(centre, d)).enviroBlock).ToArray();
        Assert.Equal(new[] { 1, 4 }, opened);
        Assert.True(cell.enviroBlock);

        // With one neighbour open, only the rotation that puts position 1 on it is clear.
        grid.FillEnviroBlock(true);
        int open = grid.GetNeighbourIndex(centre, 2);
        grid.GetCell(open).enviroBlock = false;
        BiomeData.WallDef def = new BiomeData.WallDef { require_clear = new List<int> { 1 } };
        int rotation;
        Assert.True(grid.FindClearFootprintRotation(cell, def, out rotation));
        grid.MarkEnviroFootprint(cell, new List<int> { 1 }, rotation, true);
        Assert.True(grid.GetCell(open).enviroBlock);

        // A cell that touches no open ground takes no wall.
        Assert.False(grid.FindClearFootprintRotation(grid.GetCell(Index(3, 3)), def, out rotation));
        Assert.Equal(6, rotation);
    }

    [Fact]
    public void NeighboursStopAtTheEdge()
    {
        List<int> neighbours = new List<int>();
        grid.Neighbours(neighbours, Index(16, 16));
        Assert.Equal(6, neighbours.Count);

        neighbours.Clear();
        grid.Neighbours(neighbours, 0);
        Assert.Equal(new[] { 1, Index(0, 1) }, neighbours.OrderBy(i => i).ToArray());
        Assert.Contains(-1, Enumerable.Range(0, 6).Select(d => grid.GetNeighbourIndex(0, d)));

        // The pathing form leaves out blocked cells.
        grid.GetCell(1).navBlocked = true;
        neighbours.Clear();
        grid.Neighbours(neighbours, 0, 0);
        Assert.Equal(new[] { Index(0, 1) }, neighbours.ToArray());
    }
}

/// <summary>
/// Job 9: the chunk meshes that draw a grid, and job 24: the map editor painting a cell.
/// </summary>
public class HexMeshTests : Host
{
    [Fact]
    public void ChunksTriangulateTheirCellsAndWalls()
    {
        HexGrid grid = null;
        UnityHost.Build(() => grid = Scenes.Grid("Grid", 1, 1));
        HexCell cell = grid.GetCell(17);
        cell.height = 2f;
        cell.wallmask = (1 << 0) | (1 << 3);
        cell.revealed = true;
        grid.Refresh();

        Mesh mesh = grid.GetComponentInChildren<MeshFilter>().mesh;
        Assert.Equal(256 * 18, mesh.vertices.Length);
        Assert.Equal(mesh.vertices.Length, mesh.triangles.Length);
        Assert.Equal(2f, mesh.vertices[17 * 18].y);
        Assert.Equal(1f, mesh.uv2[17 * 18].x);
        Assert.Equal(0f, mesh.uv2[0].x);

        // With walls on, each marked side adds a wall down to the ground.
        grid.SetEnableWalls(true);
        grid.Refresh();
        mesh = grid.GetComponentInChildren<MeshFilter>().mesh;
        Assert.Equal(256 * 18 + 2 * 6, mesh.vertices.Length);
        Assert.Contains(mesh.vertices, v => v.y == 0f && (v - cell.localPosition).magnitude > 1f && (v - cell.localPosition).magnitude < 2f);

        // A chunk marked dirty is rebuilt on the next frame.
        cell.color = Color.red;
        grid.GetChunkAtCoordinate(1, 1).Dirty = true;
        UnityHost.Step();
        Assert.Equal(Color.red, grid.GetComponentInChildren<MeshFilter>().mesh.colors[17 * 18]);
    }

    [Fact]
    public void TheMapEditorPaintsTheCellUnderTheMouse()
    {
        Game.Instance.currentPlanet.layout = SavedGame.Layout.Open;
        UnityHost.LoadScene("Planet");
        Input("wait 0.1");
        // Its colours show only while it is on.
        Assert.Null(GameObject.Find("Red"));
        Input("enable MapEditor", "click Red", "mouse 640 360", "hold Mouse0", "wait 0.1", "release Mouse0");
        HexMapEditor editor = GameObject.Find("Debug").transform.Find("MapEditor").GetComponent<HexMapEditor>();
        RaycastHit hit;
        Assert.True(Physics.Raycast(PlayerController.Instance.Camera.ScreenPointToRay(new Vector3(640f, 360f, 0f)), out hit));
        Assert.Equal(Color.red, editor.hexGrid.GetCellAtPoint(hit.point).color);
        Assert.Equal(1, editor.hexGrid.Cells.Count(c => c.color == Color.red));
    }
}
