/*
 * Holds one rectangular slice of the grid's cells and turns them into a mesh through the child
 * HexMesh found in Awake. HexGrid fills it by calling Resize, then AddCell with local index x + z
 * * width. Bulk edits either triangulate at once (Randomize, Clear) or set Dirty, which
 * RefreshIfDirty clears after triangulating.
 */
using UnityEngine;

public class HexGridChunk : MonoBehaviour
{
    /// <summary>
    /// A color with a relative pick weight; the constructor takes channels in 0 to 255.
    /// </summary>
    struct ColorWeight
    {
        public float weight;
        public Color color;
        public ColorWeight(float w, float r, float g, float b)
        {
            weight = w;
            color = new Color(r / 255f, g / 255f, b / 255f);
        }
    }

    HexMesh hexMesh;

    public HexCell[] cells;

    public HexMesh Mesh
    {
        get
        {
            return hexMesh;
        }
    }

    public bool Dirty { get; set; }


    void Awake()
    {
        hexMesh = this.GetComponentInChildren<HexMesh>();
    }

    void Start()
    {
    }

    public void Resize(int chunkSizeX, int chunkSizeZ)
    {
        cells = new HexCell[chunkSizeX * chunkSizeZ];
    }

    public void AddCell(int index, HexCell cell)
    {
        cells[index] = cell;
    }

    public void Randomize()
    {
        ColorWeight[] colors = new ColorWeight[]{
            new ColorWeight(5,   230, 166, 68),
            new ColorWeight(2,   225, 131, 57),
            new ColorWeight(1,   182, 87, 29),
        };
        float total = 0;
        foreach (ColorWeight def in colors)
        {
            total += def.weight;
        }

        foreach (var cell in cells)
        {
            if (cell != null)
            {
                // With weights 5, 2, 1 the total is 8, so a chance in (0, 5) picks the first
                // color, (5, 7) the second and (7, 8) the third. A chance exactly on a boundary
                // matches no entry and leaves the color unchanged.
                float chance = UnityEngine.Random.Range(0f, total);
                float accumulator = 0;
                foreach (ColorWeight def in colors)
                {
                    if (chance > accumulator && chance < accumulator + def.weight)
                    {
                        cell.color = def.color;
                    }
                    accumulator += def.weight;
                }
            }
        }

        hexMesh.Triangulate(cells);
    }

    public void Clear(Color c)
    {


        foreach (var cell in cells)
        {
            if (cell != null)
            {
                cell.color = c;
            }
        }

        hexMesh.Triangulate(cells);
    }

    public void Triangulate() 
    {
        hexMesh.Triangulate(cells);
    }

    public void RefreshIfDirty() 
    {
        if (Dirty)
        {
            Triangulate();
            Dirty = false;
        }
    }

    public void ClearReveal(bool reveal)
    {
        foreach (var cell in cells)
        {
            // Only cells whose flag actually changes mark the chunk dirty.
            if (cell != null && cell.revealed != reveal)
            {
                cell.revealed = reveal;
                Dirty = true;
            }
        }
    }
}
