/*
 * Builds a centred hex map of cellCountX by cellCountZ cells, stores them row-major in one array,
 * and hands each cell to the chunk that covers it so each chunk can triangulate its own slice.
 * Queries turn world points into cell indices, and cube coordinates (q, r, s) from Hex back into
 * indices; off-grid results come back as false or null. Area operations draw spirals, rings or
 * lines of Hex values into the shared static lists Hex.hexResults, Hex.hexResults2 and lineCache,
 * then set flags, colors or tile data on the matching cells. Reveal changes mark chunks dirty, and
 * Update retriangulates dirty chunks every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HexGrid : MonoBehaviour
{
    /// <summary>
    /// Chunk counts and sizes are read once in Awake, so changing them later does not resize the
    /// grid. With the defaults each axis has 16 * 16 = 256 cells.
    /// </summary>
    public int chunkCountX = 16;

    public int chunkCountZ = 16;

    public int chunkSizeX = 16;

    public int chunkSizeZ = 16;
    
    public Color defaultColor = Color.white;
    public Color hitColor = Color.magenta;

    /// <summary>
    /// Total cells per axis, set in Awake as chunk count times chunk size.
    /// </summary>
    int cellCountX;
    int cellCountZ;

    public HexGridChunk chunkPrefab;

    /// <summary>
    /// Spiral radius for wall decor footprints; footprint lists index into a spiral of this radius.
    /// </summary>
    private const int FOOTPRINT_RADIUS = 2;

    /// <summary>
    /// When set, Start triangulates every chunk once.
    /// </summary>
    public bool triangulateOnStart;

    public bool labelsEnabled;

    /// <summary>
    /// Flips the meaning of HexCell.revealed. New cells start with revealed equal to this value,
    /// which reads as hidden, and revealing writes the opposite value. IsRevealed compares against
    /// it the same way.
    /// </summary>
    public bool inverseReveal;

    /// <summary>
    /// Tile definitions from SetTileDefs. The tileidx overloads index into this list, so it must be
    /// set before they are called.
    /// </summary>
    private List<BiomeData.TileDef> tiledef;

    /// <summary>
    /// All cells in row-major order: index = x + z * cellCountX for square-grid column x and row z.
    /// </summary>
    HexCell[] cells;

    /// <summary>
    /// Chunks in the same row-major order, chunkX + chunkZ * chunkCountX.
    /// </summary>
    HexGridChunk[] chunks;


    /// <summary>
    /// The counts must be computed before anything is allocated. Chunks must exist before cells,
    /// because CreateCell files each cell into its chunk's array, which Resize sizes.
    /// </summary>
    private void Awake()
    {
        cellCountX = chunkCountX * chunkSizeX;
        cellCountZ = chunkCountZ * chunkSizeZ;
        CreateChunks();
        CreateCells();
    }

    void CreateChunks()
    {
        chunks = new HexGridChunk[chunkCountX * chunkCountZ];

        int i = 0;
        for (int z = 0; z < chunkCountZ; z++)
        {
            for (int x = 0; x < chunkCountX; x++)
            {
                HexGridChunk chunk = chunks[i++] = Instantiate(chunkPrefab, transform);

                chunk.Resize(chunkSizeX, chunkSizeZ);
            }
        }
    }

    void CreateCells()
    {
        cells = new HexCell[cellCountZ * cellCountX];

        int i = 0;
        for (int z = 0; z < cellCountZ; z++)
        {
            for (int x = 0; x < cellCountX; x++)
            {
                CreateCell(x, z, i++);
            }
        }
    }



    void Start()
    {
        if (triangulateOnStart)
        {
            Refresh();
        }
    }

    private void Update()
    {
        RefreshIfDirty();
    }


    /// <summary>
    /// Triangulates every chunk whether or not it is marked Dirty.
    /// </summary>
    public void Refresh()
    {
        foreach (HexGridChunk chunk in chunks)
        {
            chunk.Triangulate();
        }
    }


    /// <summary>
    /// Places the cell for square-grid column x and row z. position is a fixed offset of half the
    /// grid back along both axes, so the map is centred on the grid origin. position2 lays out
    /// offset rows: odd rows shift right by half a cell width, and rows sit 1.5 outer radii apart.
    /// </summary>
    void CreateCell(int x, int z, int i)
    {
        // Example with cellCountX = 256: col = -128, so every cell moves 128 cell widths toward
        // negative x.
        int col = -cellCountX / 2;
        int row = -cellCountZ / 2;
        Vector3 position;
        position.x = (col) * (HexMetrics.innerRadius * 2f);
        position.y = 0.0f;
        position.z = (row) * (HexMetrics.outerRadius * 2f * 0.75f);

        Vector3 position2;
        // z * 0.5f - z / 2 mixes float and integer division. For z = 3 it is 1.5 - 1 = 0.5, and
        // for z = 4 it is 2 - 2 = 0, so only odd rows get the half-cell shift.
        position2.x = (x + z * 0.5f - z / 2) * (HexMetrics.innerRadius * 2f);
        position2.y = 0f;
        position2.z = z * (HexMetrics.outerRadius * 1.5f);

        HexCell cell = cells[i] = new HexCell();

        cell.localPosition = position2 + position;
                
        cell.coordinates = HexCoordinates.FromSquareGrid(x, z);
        cell.color = defaultColor;
        // Starting at inverseReveal leaves every cell hidden until LOSReveal or ClearReveal
        // changes it.
        cell.revealed = inverseReveal;

        AddCellToChunk(x, z, cell);

    }

    /// <summary>
    /// Splits global x, z into chunk and local coordinates. With 16 by 16 chunks, x = 37, z = 20
    /// gives chunk (2, 1) at chunks[18] and local (5, 4) at chunk slot 5 + 4 * 16 = 69.
    /// </summary>
    void AddCellToChunk(int x, int z, HexCell cell)
    {
        int chunkX = x / chunkSizeX;
        int chunkZ = z / chunkSizeZ;

        HexGridChunk chunk = chunks[chunkX + chunkZ * chunkCountX];

        int localX = x - chunkX * chunkSizeX;
        int localZ = z - chunkZ * chunkSizeZ;
        chunk.AddCell(localX + localZ * chunkSizeX, cell);
    }



    /// <summary>
    /// Takes square-grid cell coordinates, not chunk coordinates, and x and z must lie inside the
    /// grid. Each is divided by the chunk size to find the chunk.
    /// </summary>
    public HexGridChunk GetChunkAtCoordinate(int x, int z)
    {
        int chunkX = x / chunkSizeX;
        int chunkZ = z / chunkSizeZ;
        return chunks[chunkX + chunkZ * chunkCountX];
    }

    /// <summary>
    /// Converts cube X back to the offset column X + Z / 2, then to a row-major index. Example with
    /// cellCountX = 256: X = 3, Z = 5 gives column 5 and index 3 + 1280 + 2 = 1285.
    /// </summary>
    int IndexFromHexCoordinates(HexCoordinates coordinates)
    {
        return coordinates.X + coordinates.Z * cellCountX + coordinates.Z / 2;
    }

    /// <summary>
    /// Points outside the grid are ignored. Only the cell color changes and no chunk is marked
    /// dirty, so the mesh shows it after a later triangulation.
    /// </summary>
    public void ColorCell(Vector3 position, Color color)
    {
        HexCell cell = GetCellAtPoint(position);

        if (cell != null)
        {
            cell.color = color;
        }
    }

    /// <summary>
    /// index must be in [0, Cells.Length).
    /// </summary>
    public HexCell GetCell(int index)
    {
        return cells[index];
    }


    public HexCell GetCellAtPoint(Vector3 position)
    {
        int index;

        if (GetIndexAtPoint(position, out index))
        {
            return cells[index];
        }

        return null;
    }

    /// <summary>
    /// Keeps cube coordinates only if the offset column q + s / 2 and the row s both fall inside
    /// the grid, then applies the same index formula as IndexFromHexCoordinates. On failure idx is
    /// 0, which is also a valid index, so callers must check the return value.
    /// </summary>
    public bool GetIndexFromCoordinate(int q, int r, int s, out int idx)
    {
        if ((q + s / 2 >= 0)
                    && (q + s / 2 < cellCountX)
                    && (s >= 0)
                    && (s < cellCountZ))
        {
            idx = q + s * cellCountX + s / 2;

            return true;
        }


        idx = 0;

        return false;
    }

    public HexCell GetCellAtCoordinate(int q, int r, int s)
    {
        int index;

        if (GetIndexFromCoordinate(q, r, s, out index))
        {
            return cells[index];
        }


        return null;
    }


    /// <summary>
    /// Returns false with index 0 for points outside the grid. The point is first taken into the
    /// grid's local space.
    /// </summary>
    public bool GetIndexAtPoint(Vector3 position, out int index)
    {
        int col = -cellCountX / 2;
        int row = -cellCountZ / 2;
        Vector3 pos_offset;
        pos_offset.x = (col) * (HexMetrics.innerRadius * 2f);
        pos_offset.y = 0.0f;
        pos_offset.z = (row) * (HexMetrics.outerRadius * 2f * 0.75f);

        // The grid origin is shifted so the grid is centred. The offset is removed after
        // converting to local space, so the hex lookup works in the same unshifted frame
        // CreateCell used for position2.
        position = transform.InverseTransformPoint(position) - pos_offset;
        HexCoordinates coordinates = HexCoordinates.FromPosition(position);

        // A cell is in the grid when its offset column X + Z / 2 lies in [0, cellCountX) and its
        // row Z lies in [0, cellCountZ).
        if ((coordinates.X + coordinates.Z / 2 >= 0) &&
            (coordinates.X + coordinates.Z / 2 < cellCountX) &&
            (coordinates.Z >= 0)
            && (coordinates.Z < cellCountZ))
        {
            index = IndexFromHexCoordinates(coordinates);
            return true;
        }

        index = 0;

        return false;
        
    }

    /// <summary>
    /// Shared by every HexGrid instance. Every method that fills it clears it when done and none
    /// clears it before drawing, so it must be empty on entry.
    /// </summary>
    static List<Hex> lineCache = new List<Hex>();
    /// <summary>
    /// Colors every grid cell within radius hex steps of cells[index], found with Hex.Spiral;
    /// spiral entries off the grid are skipped.
    /// </summary>
    public void Paint(int index, int radius, Color color)
    {
        HexCell cell = cells[index];
        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, radius, Hex.hexResults);
        foreach (Hex hex_radial in Hex.hexResults)
        {
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                neigbhor.color = color;
            }
        }
    }

    /// <summary>
    /// Covers the same area as the color overload but writes the tile's uv pair and wall-distance
    /// gradient. SetTileDefs must have been called first.
    /// </summary>
    public void Paint(int index, int radius, int tileidx)
    {
        BiomeData.TileDef def = tiledef[tileidx];
        HexCell cell = cells[index];
        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, radius, Hex.hexResults);
        foreach (Hex hex_radial in Hex.hexResults)
        {
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                neigbhor.uv = new Vector2(def.uv[0], def.uv[1]);
                neigbhor.tile_wall_distance_gradient = def.gradient;
            }
        }
    }

    /// <summary>
    /// Writes one cell's tile and touches no shared list, which PaintDecorFootprint relies on while
    /// it iterates Hex.hexResults.
    /// </summary>
    public void Paint(HexCell cell, int tileidx)
    {
        BiomeData.TileDef def = tiledef[tileidx];
        cell.uv = new Vector2(def.uv[0], def.uv[1]);
        cell.tile_wall_distance_gradient = def.gradient;
    }

    /// <summary>
    /// Colors the cells on the line that HexLinedraw traces between the two cells.
    /// </summary>
    public void PaintLine(int from, int to, Color color)
    {
        HexCell start = cells[from];
        HexCell dst = cells[to];
        Hex src_hex = HexFromCell(start);
        Hex dst_hex = HexFromCell(dst);
        Hex.hexResults.Clear();
        FractionalHex.HexLinedraw(src_hex, dst_hex, Hex.hexResults);
        foreach (Hex hex_path in Hex.hexResults)
        {
            HexCell neigbhor = GetCellAtCoordinate(hex_path.q, hex_path.r, hex_path.s);
            if (neigbhor != null)
            {
                neigbhor.color = color;
            }
        }
    }
    public void PaintLine(int from, int to, int tileidx)
    {
        BiomeData.TileDef def = tiledef[tileidx];
        HexCell start = cells[from];
        HexCell dst = cells[to];
        Hex src_hex = HexFromCell(start);
        Hex dst_hex = HexFromCell(dst);
        Hex.hexResults.Clear();
        FractionalHex.HexLinedraw(src_hex, dst_hex, Hex.hexResults);
        foreach (Hex hex_path in Hex.hexResults)
        {
            HexCell neigbhor = GetCellAtCoordinate(hex_path.q, hex_path.r, hex_path.s);
            if (neigbhor != null)
            {
                neigbhor.uv = new Vector2(def.uv[0], def.uv[1]);
                neigbhor.tile_wall_distance_gradient = def.gradient;
            }
        }
    }
    /// <summary>
    /// Draws a thick line. The line goes into lineCache and each line hex is widened by a spiral in
    /// Hex.hexResults. Two lists are needed because the inner spiral clears hexResults on every
    /// step. Overlapping spirals repaint shared cells, which is harmless for a color.
    /// </summary>
    public void PaintLine(int from, int to, int radius, Color color)
    {
        HexCell start = cells[from];
        HexCell dst = cells[to];
        Hex src_hex = HexFromCell(start);
        Hex dst_hex = HexFromCell(dst);
        FractionalHex.HexLinedraw(src_hex, dst_hex, lineCache);
        foreach (Hex hex_path in lineCache)
        {
            Hex.hexResults.Clear();
            Hex.Spiral(hex_path, radius, Hex.hexResults);
            foreach (Hex hex_radial in Hex.hexResults)
            {
                HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
                if (neigbhor != null)
                {
                    neigbhor.color = color;
                }
            }
        }
        lineCache.Clear();
    }
    /// <summary>
    /// Tile version of the thick line, using the same two-list arrangement.
    /// </summary>
    public void PaintLine(int from, int to, int radius, int tileidx)
    {
        BiomeData.TileDef def = tiledef[tileidx];
        HexCell start = cells[from];
        HexCell dst = cells[to];
        Hex src_hex = HexFromCell(start);
        Hex dst_hex = HexFromCell(dst);
        FractionalHex.HexLinedraw(src_hex, dst_hex, lineCache);
        foreach (Hex hex_path in lineCache)
        {
            Hex.hexResults.Clear();
            Hex.Spiral(hex_path, radius, Hex.hexResults);
            foreach (Hex hex_radial in Hex.hexResults)
            {
                HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
                if (neigbhor != null)
                {
                    neigbhor.uv = new Vector2(def.uv[0], def.uv[1]);
                    neigbhor.tile_wall_distance_gradient = def.gradient;
                }
            }
        }
        lineCache.Clear();
    }



    /// <summary>
    /// Debug view of spiral order. Each entry is logged and shaded grey by its position in the
    /// spiral, 10/255 brighter per step, so entry 0 is black and entry 5 is 50/255.
    /// </summary>
    public void PaintDebugSpiral(int index, int radius, Color color)
    {
        Log.Write(string.Format("PaintDebugSpiral({0}, {1}, {2}) ", index, radius, color));
        HexCell cell = cells[index];
        Hex hex = HexFromCell(cell);
        Log.Write(string.Format("   START PAINT ({0}, {1}, {2}) ", hex.q, hex.r, hex.s));
        Hex.hexResults.Clear();
        Hex.Spiral(hex, radius, Hex.hexResults);
        for (int i = 0; i < Hex.hexResults.Count; i++)
        {
            Hex hex_radial = Hex.hexResults[i];
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            Log.Write(string.Format("      RING PAINT {3} ({0}, {1}, {2}) ", hex_radial.q, hex_radial.r, hex_radial.s, neigbhor));
            if (neigbhor != null)
            {
                int byte_normal = 10;

                neigbhor.color = new Color((byte_normal * i) / 255f, (byte_normal * i) / 255f, (byte_normal * i) / 255f);
            }
        }
    }

    /// <summary>
    /// Same as the index overload, but starts from a given cell.
    /// </summary>
    public void PaintDebugSpiral(HexCell cell, int radius)
    {
        Log.Write(string.Format("PaintDebugSpiral({0}, {1}) ", cell, radius));
        
        Hex hex = HexFromCell(cell);
        Log.Write(string.Format("   START PAINT ({0}, {1}, {2}) ", hex.q, hex.r, hex.s));
        Hex.hexResults.Clear();
        Hex.Spiral(hex, radius, Hex.hexResults);
        for (int i = 0; i < Hex.hexResults.Count; i++)
        {
            Hex hex_radial = Hex.hexResults[i];
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            Log.Write(string.Format("      RING PAINT {3} ({0}, {1}, {2}) ", hex_radial.q, hex_radial.r, hex_radial.s, neigbhor));
            if (neigbhor != null)
            {
                int byte_normal = 10;

                neigbhor.color = new Color((byte_normal * i) / 255f, (byte_normal * i) / 255f, (byte_normal * i) / 255f);
            }
        }
    }

    /// <summary>
    /// Tests all six rotations and picks one of the passing ones at random. Random.Range with int
    /// bounds excludes idx, so any stored slot can be chosen. When none pass it returns false, and
    /// the loop leaves rotation at 6.
    /// </summary>
    public bool FindClearFootprintRotation(HexCell cell, BiomeData.WallDef def, out int rotation)
    {
        int idx = 0;
        int[] results = new int[6];
        for (rotation = 0; rotation < 6; rotation++)
        {
            if (IsWallDecorFootprintClear(cell, def, rotation))
            {
                results[idx++] = rotation;
            }
        }

        if (idx > 0)
        {
            rotation = results[UnityEngine.Random.Range(0, idx)];
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rotates each hex in place about around by rotation sixth-turns via Hex.RotateLeft; zero
    /// leaves the list unchanged.
    /// </summary>
    void RotateHexListLeft(List<Hex> list, Hex around, int rotation)
    {
        if (rotation > 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = Hex.RotateLeft(list[i], around, rotation);
            }
        }
    }

    /// <summary>
    /// A footprint cell must be enviroBlock, carry no decor and still touch at least one open
    /// neighbour, so decor sits on wall edges. footprint, require_clear and require_blocked hold
    /// positions in the rotated spiral list, not distances. Position 0 is always held to the
    /// footprint test, and spiral positions off the grid pass every test.
    /// </summary>
    public bool IsWallDecorFootprintClear(HexCell cell, BiomeData.WallDef def, int rotation = 0)
    {
        Hex hex = HexFromCell(cell);
        // Uses hexResults2 because CellBordersUnblocked clears and refills Hex.hexResults inside
        // this loop, which would wipe a spiral stored there mid-iteration.
        Hex.hexResults2.Clear();
        Hex.Spiral(hex, FOOTPRINT_RADIUS, Hex.hexResults2);
        RotateHexListLeft(Hex.hexResults2, hex, rotation);
        for (int radius = 0; radius < Hex.hexResults2.Count; radius++)
        {
            Hex hex_radial = Hex.hexResults2[radius];
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                if ((def.footprint != null && def.footprint.Contains(radius)) ||
                    radius == 0)
                {
                    if (!neigbhor.enviroBlock || neigbhor.hasDecor || !CellBordersUnblocked(neigbhor))
                    {
                        return false;
                    }
                }

                if (def.require_clear != null && def.require_clear.Contains(radius))
                {
                    if (neigbhor.enviroBlock || neigbhor.hasDecor)
                    {
                        return false;
                    }
                }

                if (def.require_blocked != null && def.require_blocked.Contains(radius))
                {
                    if (!neigbhor.enviroBlock)
                    {
                        return false;
                    }
                }
            }
            // With no lists at all, only position 0 is checked before the loop stops.
            if (def.footprint == null && def.require_clear == null && def.require_blocked == null)
            {
                break;
            }
        }
        return true;
    }

    /// <summary>
    /// With a null footprint, only the anchor cell gets hasDecor and no blocking is set. Otherwise
    /// every listed spiral position in the grid gets enviroBlock = blocked, which can also unblock
    /// cells.
    /// </summary>
    public void MarkEnviroFootprint(HexCell cell, List<int> footprint, int rotation, bool blocked)
    {
        if (footprint == null)
        {
            cell.hasDecor = true;
            return;
        }

        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, FOOTPRINT_RADIUS, Hex.hexResults);
        RotateHexListLeft(Hex.hexResults, hex, rotation);
        for (int radius = 0; radius < Hex.hexResults.Count; radius++)
        {
            Hex hex_radial = Hex.hexResults[radius];
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                // footprint is non-null here, so only the Contains test decides.
                if (footprint == null && radius == 0 || footprint.Contains(radius))
                {
                    neigbhor.enviroBlock = blocked;
                }
            }
        }
    }

    /// <summary>
    /// Marks decor on listed positions. With decor false nothing changes, since hasDecor is only
    /// ever set true here.
    /// </summary>
    public void StampDecorFootprint(HexCell cell, List<int> footprint, int rotation, bool decor)
    {
        if (footprint == null)
        {
            cell.hasDecor |= decor;
            return;
        }

        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, FOOTPRINT_RADIUS, Hex.hexResults);
        RotateHexListLeft(Hex.hexResults, hex, rotation);
        for (int radius = 0; radius < Hex.hexResults.Count; radius++)
        {
            Hex hex_radial = Hex.hexResults[radius];
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                if (footprint == null && radius == 0 || footprint.Contains(radius))
                {
                    if (decor)
                    {
                        neigbhor.hasDecor = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks decor on every cell in a plain spiral of the given radius, with no rotation or
    /// footprint list.
    /// </summary>
    public void StampDecorFootprint(HexCell cell, int radius, bool decor)
    {
        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, radius, Hex.hexResults);
        for (int i = 0; i < Hex.hexResults.Count; i++)
        {
            Hex hex_radial = Hex.hexResults[i];
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                if (decor)
                {
                    neigbhor.hasDecor = true;
                }
            }
        }
    }

    /// <summary>
    /// Paints the tile on listed spiral positions. A null footprint instead marks the anchor cell
    /// as decor and paints nothing.
    /// </summary>
    public void PaintDecorFootprint(HexCell cell, List<int> footprint, int rotation, int tileidx)
    {
        if (footprint == null)
        {
            cell.hasDecor = true;
            return;
        }

        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, FOOTPRINT_RADIUS, Hex.hexResults);
        RotateHexListLeft(Hex.hexResults, hex, rotation);
        for (int radius = 0; radius < Hex.hexResults.Count; radius++)
        {
            Hex hex_radial = Hex.hexResults[radius];
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                if (footprint == null && radius == 0 || footprint.Contains(radius))
                {
                    Paint(neigbhor, tileidx);
                }
            }
        }
    }

    /// <summary>
    /// World-point entry; points off the grid do nothing.
    /// </summary>
    public void ConstructionBlock(Vector3 pos, int radius, bool block)
    {
        int index;

        if (GetIndexAtPoint(pos, out index))
        {
            ConstructionBlock(index, radius, block);
        }
    }

    /// <summary>
    /// Sets constructionBlocked on every grid cell within radius of cells[index].
    /// </summary>
    void ConstructionBlock(int index, int radius, bool block)
    {
        HexCell cell = cells[index];
        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, radius, Hex.hexResults);
        foreach (Hex hex_radial in Hex.hexResults)
        {
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                neigbhor.constructionBlocked = block;
            }
        }
    }

    /// <summary>
    /// World-point entry; points off the grid do nothing.
    /// </summary>
    public void NavBlock(Vector3 pos, int radius, bool block)
    {
        int index;

        if (GetIndexAtPoint(pos, out index))
        {
            NavBlock(index, radius, block);
        }
    }

    /// <summary>
    /// Sets navBlocked across the spiral. IsPathClear, IsCellPathable and the unblocked-tile
    /// searches all read this flag.
    /// </summary>
    void NavBlock(int index, int radius, bool block)
    {
        HexCell cell = cells[index];
        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, radius, Hex.hexResults);
        foreach (Hex hex_radial in Hex.hexResults)
        {
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                neigbhor.navBlocked = block;
            }
        }
    }


    /// <summary>
    /// Points off the grid reveal nothing, and the count of revealed cells is discarded.
    /// </summary>
    public void LOSRevealAtPosition(Vector3 pos, int radius)
    {
        int index;

        if (GetIndexAtPoint(pos, out index))
        {
            LOSReveal(index, radius);
        }
    }

    /// <summary>
    /// Casts a line from the cell to each hex on the ring at distance radius, so the lines cover
    /// the interior cells. Along a line, the first enviroBlock cell starts wall_counter, which then
    /// grows on every later in-grid cell, and the line stops once the counter exceeds overflow.
    /// Returns how many cells changed from hidden to revealed; a cell on several lines counts once.
    /// </summary>
    public int LOSReveal(int index, int radius, int overflow = 0)
    {

        int count = 0;
        HexCell cell = cells[index];
        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Ring(hex, radius, Hex.hexResults);
        foreach (Hex hex_path in Hex.hexResults)
        {
            int wall_counter = 0;
            FractionalHex.HexLinedraw(hex, hex_path, lineCache);

            foreach (Hex hex_radial1 in lineCache)
            {
                
                HexCell neigbhor = GetCellAtCoordinate(hex_radial1.q, hex_radial1.r, hex_radial1.s);
                if (neigbhor != null)
                {
                    // With overflow 0, the first wall sets the counter to 1 and stops the line
                    // before that wall is revealed. With overflow 1, the wall cell is revealed and
                    // the next cell stops the line.
                    if (wall_counter > 0 || neigbhor.enviroBlock)
                    {
                        ++wall_counter;
                    }
                    if (wall_counter > overflow)
                    {
                        break;
                    }

                    if (neigbhor.revealed == inverseReveal)
                    {
                        
                        neigbhor.revealed = !inverseReveal;

                        int x, z;
                        // Marks the chunk that owns the cell dirty, so Update retriangulates it.
                        HexCoordinates.ToSquareGrid(neigbhor.coordinates, out x, out z);
                        GetChunkAtCoordinate(x, z).Dirty = true;

                        ++count;
                    }
                }
            }
            // Cleared after each ray so the next HexLinedraw starts empty; Hex.hexResults still
            // holds the ring being iterated.
            lineCache.Clear();
        }

        return count;
    }

    /// <summary>
    /// Cell coordinates X, Y, Z map to Hex q, r, s.
    /// </summary>
    Hex HexFromCell(HexCell cell)
    {
        return new Hex(cell.coordinates.X, cell.coordinates.Y, cell.coordinates.Z);
    }

    /// <summary>
    /// False when either point is off the grid.
    /// </summary>
    public bool HasLOS(Vector3 from, Vector3 to)
    {
        HexCell srccell = GetCellAtPoint(from);
        HexCell dstcell = GetCellAtPoint(to);




        if (srccell != null && dstcell != null)
        {
            Hex src_hex = HexFromCell(srccell);
            Hex dst_hex = HexFromCell(dstcell);


            return HasLOS(src_hex, dst_hex);

        }

        return false;
    }

    /// <summary>
    /// Any traced cell that is off the grid or enviroBlock breaks sight.
    /// </summary>
    bool HasLOS(Hex from, Hex to)
    {
        bool has_los = true;


        FractionalHex.HexLinedraw(from, to, lineCache);
        foreach (Hex hex_path in lineCache)
        {

            HexCell neigbhor = GetCellAtCoordinate(hex_path.q, hex_path.r, hex_path.s);
            if (neigbhor == null || neigbhor.enviroBlock)
            {
                has_los = false;
                break;
            }

        }
        lineCache.Clear();
        return has_los;
    }

    /// <summary>
    /// False when either point is off the grid. The source cell's walldistance becomes the
    /// reference for avoid_walls.
    /// </summary>
    public bool IsPathClear(Vector3 from, Vector3 to, Pathfinder.PathParams path_params)
    {
        HexCell srccell = GetCellAtPoint(from);
        HexCell dstcell = GetCellAtPoint(to);




        if (srccell != null && dstcell != null)
        {
            Hex src_hex = HexFromCell(srccell);
            Hex dst_hex = HexFromCell(dstcell);


            return IsPathClear(src_hex, dst_hex, path_params, srccell.walldistance);

        }

        return false;
    }

    /// <summary>
    /// A line cell fails if it is off the grid, enviroBlock, navBlocked, or below
    /// min_wall_distance. With avoid_walls it also fails if it is closer to a wall than the source.
    /// lastwalldistance is never updated, so a source at walldistance 3 rejects any cell at 2 along
    /// the whole line.
    /// </summary>
    bool IsPathClear(Hex from, Hex to, Pathfinder.PathParams path_params, int lastwalldistance)
    {
        bool is_path_clear = true;


        FractionalHex.HexLinedraw(from, to, lineCache);
        foreach (Hex hex_path in lineCache)
        {

            HexCell neigbhor = GetCellAtCoordinate(hex_path.q, hex_path.r, hex_path.s);
            if (neigbhor == null || neigbhor.enviroBlock || neigbhor.navBlocked)
            {
                is_path_clear = false;
                break;
            }
            if (path_params.avoid_walls && neigbhor.walldistance < lastwalldistance)
            {
                is_path_clear = false;
                break;
            }
            if (neigbhor.walldistance < path_params.min_wall_distance)
            {
                is_path_clear = false;
                break;
            }

        }
        lineCache.Clear();
        return is_path_clear;
    }

    /// <summary>
    /// Points off the grid count as revealed.
    /// </summary>
    public bool IsRevealedAtPosition(Vector3 pos)
    {
        int index;

        if (GetIndexAtPoint(pos, out index))
        {
            return IsRevealed(index);
        }

        return true;
    }

    /// <summary>
    /// True when the stored flag differs from inverseReveal.
    /// </summary>
    public bool IsRevealed(int index)
    {
        HexCell cell = cells[index];
        return cell.revealed != inverseReveal;
    }

    /// <summary>
    /// Writes value to enviroBlock for every grid cell within radius, so it can block as well as
    /// clear.
    /// </summary>
    public void ClearEnviroBlock(int index, int radius, bool value)
    {
        HexCell cell = cells[index];
        Hex hex = HexFromCell(cell);
        Hex.hexResults.Clear();
        Hex.Spiral(hex, radius, Hex.hexResults);
        foreach (Hex hex_radial in Hex.hexResults)
        {
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null)
            {
                neigbhor.enviroBlock = value;
            }
        }
    }

    /// <summary>
    /// Thick-line version, using lineCache for the line and Hex.hexResults for each spiral.
    /// </summary>
    public void ClearLineEnviroBlock(int from, int to, int radius, bool value)
    {
        HexCell start = cells[from];
        HexCell dst = cells[to];
        Hex src_hex = HexFromCell(start);
        Hex dst_hex = HexFromCell(dst);
        FractionalHex.HexLinedraw(src_hex, dst_hex, lineCache);

        foreach (Hex hex_path in lineCache)
        {
            Hex.hexResults.Clear();
            Hex.Spiral(hex_path, radius, Hex.hexResults);
            foreach (Hex hex_radial in Hex.hexResults)
            {
                HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
                if (neigbhor != null)
                {
                    neigbhor.enviroBlock = value;
                }
            }
        }
        lineCache.Clear();
    }

    /// <summary>
    /// True when at least one in-grid neighbour at distance 1 is not enviroBlock. It clears
    /// Hex.hexResults, so callers must not be iterating that list.
    /// </summary>
    public bool CellBordersUnblocked(HexCell cell)
    {
        Hex hex = HexFromCell(cell);

        Hex.hexResults.Clear();
        Hex.Ring(hex, 1, Hex.hexResults);
        foreach (Hex hex_radial in Hex.hexResults)
        {
            HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
            if (neigbhor != null && !neigbhor.enviroBlock)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Searches rings 1 to radius outward, so the cell at dst itself is never returned. The first
    /// ring with any in-grid cell that is not navBlocked wins, and within that ring the cell
    /// nearest src is chosen. Falls back to dst when dst is off the grid or nothing qualifies.
    /// </summary>
    public Vector3 GetClosestUnblockedTileCenter(Vector3 dst, Vector3 src, int radius)
    {
        HexCell cell = GetCellAtPoint(dst);
        if (cell == null)
        {
            return dst;
        }
        Hex hex = HexFromCell(cell);

        for (int i = 1; i <= radius; i++)
        {
            Vector3 result = dst;
            Hex.hexResults.Clear();
            Hex.Ring(hex, i, Hex.hexResults);
            float best_dist = float.MaxValue;
            bool has_result = false;
            foreach (Hex hex_radial in Hex.hexResults)
            {
                HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
                if (neigbhor != null && !neigbhor.navBlocked)
                {
                    // Positions are compared after transform.TransformVector, the same conversion
                    // GetTileCenter uses.
                    Vector3 this_dist = transform.TransformVector(neigbhor.localPosition) - src;
                    if (this_dist.magnitude < best_dist)
                    {
                        result = transform.TransformVector(neigbhor.localPosition);
                        best_dist = this_dist.magnitude;
                        has_result = true;
                    }
                }
            }
            if (has_result)
            {
                return result;
            }
        }
        return dst;
    }

    /// <summary>
    /// Collects every in-grid cell on rings 1 to radius that is not navBlocked, as raw
    /// localPosition values without the transform. An off-grid dst gives an empty list.
    /// </summary>
    public List<Vector3> GetUnblockedTileCenters(Vector3 dst, int radius)
    {
        List<Vector3> neighbourUnblockedPos = new List<Vector3>();

        HexCell cell = GetCellAtPoint(dst);
        if (cell == null)
        {
            return neighbourUnblockedPos;
        }
        Hex hex = HexFromCell(cell);

        for (int i = 1; i <= radius; i++)
        {
            Hex.hexResults.Clear();
            Hex.Ring(hex, i, Hex.hexResults);
            foreach (Hex hex_radial in Hex.hexResults)
            {
                HexCell neigbhor = GetCellAtCoordinate(hex_radial.q, hex_radial.r, hex_radial.s);
                if (neigbhor != null && !neigbhor.navBlocked)
                {
                    neighbourUnblockedPos.Add(neigbhor.localPosition);
                }
            }
        }
        return neighbourUnblockedPos;
    }

    /// <summary>
    /// Sets enviroBlock on every cell; no chunk is marked dirty.
    /// </summary>
    public void FillEnviroBlock(bool value)
    {
        foreach (HexCell cell in cells)
        {
            cell.enviroBlock = value;
        }
    }

    /// <summary>
    /// Copies index by index, so both grids must share the same layout, and this grid needs at
    /// least as many cells as srcGrid.
    /// </summary>
    public void CopyEnviroBlock(HexGrid srcGrid)
    {
        for (int i = 0; i < srcGrid.cells.Length; i++)
        {
            if (srcGrid.cells[i] != null && this.cells[i] != null)
            {
                this.cells[i].enviroBlock = srcGrid.cells[i].enviroBlock;
            }
        }
    }

    /// <summary>
    /// Returns pos unchanged when it is off the grid.
    /// </summary>
    public Vector3 GetTileCenterFromPoint(Vector3 pos)
    {
        HexCell cell = GetCellAtPoint(pos);
        if (cell != null)
        {
            return transform.TransformVector(cell.localPosition);
        }

        return pos;
    }

    /// <summary>
    /// index must be in range; Vector3.zero is returned only for an empty slot.
    /// </summary>
    public Vector3 GetTileCenter(int index)
    {
        HexCell cell = cells[index];
        if (cell != null)
        {
            return transform.TransformVector(cell.localPosition);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Cell 0 and the last cell are opposite corners of the row-major array, so the component-wise
    /// min and max of their centres bound the grid.
    /// </summary>
    public Vector3 GetMinCellPos()
    {
        return Vector3.Min(GetTileCenter(0), GetTileCenter(cells.Length - 1));
    }

    public Vector3 GetMaxCellPos()
    {
        return Vector3.Max(GetTileCenter(0), GetTileCenter(cells.Length - 1));
    }

    //----------

    public void Randomize()
    {
        Log.Write("Randomize terrain!");
        foreach (HexGridChunk chunk in chunks)
        {
            chunk.Randomize();
        }
    }

    /// <summary>
    /// Sets enableWalls on each chunk's HexMesh; nothing is retriangulated here.
    /// </summary>
    public void SetEnableWalls(bool enable)
    {

        Log.Write("Randomize terrain!");
        foreach (HexGridChunk chunk in chunks)
        {
            chunk.Mesh.enableWalls = enable;
        }
    }

    /// <summary>
    /// Each chunk recolors its cells and retriangulates at once.
    /// </summary>
    public void Clear(Color c)
    {
        Log.Write("Clear terrain!");
        foreach (HexGridChunk chunk in chunks)
        {
            chunk.Clear(c);
        }
    }
    /// <summary>
    /// Gives every cell the floor tile's uv and gradient, and the wall tile's uv as walluv. No
    /// chunk is triangulated or marked dirty.
    /// </summary>
    public void Clear( int tileidx, int wallidx)
    {
        BiomeData.TileDef def = tiledef[tileidx];
        BiomeData.TileDef def2 = tiledef[wallidx];
        foreach (HexGridChunk chunk in chunks)
        {
            foreach (var cell in chunk.cells)
            {
                cell.uv = new Vector2(def.uv[0], def.uv[1]);
                cell.tile_wall_distance_gradient = def.gradient;
                cell.walluv = new Vector2(def2.uv[0], def2.uv[1]);
            }
        }
    }

    /// <summary>
    /// Writes the raw revealed flag, which IsRevealed reads relative to inverseReveal. Chunks whose
    /// cells change are marked dirty.
    /// </summary>
    public void ClearReveal(bool reveal)
    {
        foreach (HexGridChunk chunk in chunks)
        {
            chunk.ClearReveal(reveal);
        }
    }

    /// <summary>
    /// Called from Update every frame; only chunks marked dirty retriangulate.
    /// </summary>
    public void RefreshIfDirty()
    {
        foreach (HexGridChunk chunk in chunks)
        {
            chunk.RefreshIfDirty();
        }
    }

    //----------

    public void SetTileDefs(List<BiomeData.TileDef> tiles)
    {
        tiledef = tiles;
    }

    /// <summary>
    /// Distance in hex steps between two cells, computed from their cube coordinates.
    /// </summary>
    public int HexDistance(int start, int end)
    {
        HexCell cell_start = cells[start];
        HexCell cell_end = cells[end];


        return HexDistance(cell_start, cell_end);
    }

    public int HexDistance(HexCell cell_start, HexCell cell_end)
    {

        Hex hex_start = HexFromCell(cell_start);
        Hex hex_end = HexFromCell(cell_end);
        return Hex.Distance(hex_start, hex_end);
    }

    /// <summary>
    /// Appends, without clearing the list first, the in-grid distance-1 neighbours of start that
    /// are neither enviroBlock nor navBlocked. It refills Hex.hexResults.
    /// </summary>
    public void Neighbours(List<int> neighbours, int start, int goal)
    {
        HexCell cell = cells[start];
        Hex hex = HexFromCell(cell);

        Hex.hexResults.Clear();
        Hex.Ring(hex, 1, Hex.hexResults);
        foreach (Hex hex_results in Hex.hexResults)
        {
            int idx;
            if ( GetIndexFromCoordinate( hex_results.q, hex_results.r, hex_results.s, out idx ) && IsCellPathable(idx, goal))
            {
                neighbours.Add(idx);
            }
        }
    }

    /// <summary>
    /// Same as the overload above, but keeps every in-grid neighbour regardless of blocking.
    /// </summary>
    public void Neighbours(List<int> neighbours, int start)
    {
        HexCell cell = cells[start];
        Hex hex = HexFromCell(cell);

        Hex.hexResults.Clear();
        Hex.Ring(hex, 1, Hex.hexResults);
        foreach (Hex hex_results in Hex.hexResults)
        {
            int idx;
            if (GetIndexFromCoordinate(hex_results.q, hex_results.r, hex_results.s, out idx))
            {
                neighbours.Add(idx);
            }
        }
    }

    /// <summary>
    /// Returns the neighbour in direction via Hex.Neighbor, or -1 when it falls off the grid.
    /// </summary>
    public int GetNeighbourIndex( int from, int direction )
    {
        HexCell cell = cells[from];
        Hex hex = HexFromCell(cell);
        Hex neighbor = Hex.Neighbor(hex, direction);
        int result;
        if (GetIndexFromCoordinate(neighbor.q, neighbor.r, neighbor.s, out result))
        {
            return result;
        }
        return -1;
    }

    /// <summary>
    /// A cell is pathable when it is neither enviroBlock nor navBlocked.
    /// </summary>
    public bool IsCellPathable(int index, int goal)
    {
        HexCell cell = cells[index];
        return !cell.enviroBlock && !cell.navBlocked;
    }

    /// <summary>
    /// Exposes the cell array itself, so writes through it change the grid.
    /// </summary>
    public HexCell[] Cells
    {
        get
        {
            return cells;
        }
    }
}
