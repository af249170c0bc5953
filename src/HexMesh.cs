using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mesh of one grid chunk, built from its cells: a hexagon for each cell at its height, with
/// the cell's colour, its tile uv, and in uv2 whether it is revealed and its wall distance. Where
/// enableWalls is set, a raised cell gets a wall down to the ground on each side that its wallmask
/// marks.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class HexMesh : MonoBehaviour
{
    public bool enableWalls;

    Mesh hexMesh;

    static List<Vector3> vertices = new List<Vector3>();
    static List<Color> colors = new List<Color>();
    static List<Vector2> uvs = new List<Vector2>();
    static List<Vector2> uv2s = new List<Vector2>();
    static List<int> triangles = new List<int>();

    void Awake()
    {
        GetComponent<MeshFilter>().mesh = hexMesh = new Mesh();
        hexMesh.name = "Hex Mesh";
    }

    public void Triangulate(HexCell[] cells)
    {
        hexMesh.Clear();
        vertices.Clear();
        colors.Clear();
        uvs.Clear();
        uv2s.Clear();
        triangles.Clear();

        foreach (HexCell cell in cells)
        {
            if (cell != null)
            {
                Triangulate(cell);
            }
        }

        hexMesh.vertices = vertices.ToArray();
        hexMesh.colors = colors.ToArray();
        hexMesh.uv = uvs.ToArray();
        hexMesh.uv2 = uv2s.ToArray();
        hexMesh.triangles = triangles.ToArray();
        hexMesh.RecalculateNormals();
    }

    /// <summary>
    /// The corner of a pointy-topped cell at the given angle in degrees, counter-clockwise from +x.
    /// </summary>
    static Vector3 Corner(float degrees)
    {
        float a = degrees * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(a) * HexMetrics.outerRadius, 0f, Mathf.Sin(a) * HexMetrics.outerRadius);
    }

    void Triangulate(HexCell cell)
    {
        Vector3 center = cell.localPosition + new Vector3(0f, cell.height, 0f);
        Vector2 uv2 = new Vector2(cell.revealed ? 1f : 0f, cell.walldistance);

        for (int i = 0; i < 6; i++)
        {
            AddTriangle(center, center + Corner(30f + 60f * i), center + Corner(90f + 60f * i), cell.color, cell.uv, uv2);
        }

        if (enableWalls && cell.height > 0f)
        {
            // Neighbour direction d lies at (d - 1) * 60 degrees, so its side runs between the
            // corners 30 degrees either way.
            for (int d = 0; d < 6; d++)
            {
                if ((cell.wallmask & (1 << d)) != 0)
                {
                    Vector3 c1 = center + Corner((d - 1) * 60f - 30f);
                    Vector3 c2 = center + Corner((d - 1) * 60f + 30f);
                    Vector3 down = new Vector3(0f, -cell.height, 0f);
                    AddTriangle(c1, c1 + down, c2, cell.color, cell.walluv, uv2);
                    AddTriangle(c2, c1 + down, c2 + down, cell.color, cell.walluv, uv2);
                }
            }
        }
    }

    void AddTriangle(Vector3 v1, Vector3 v2, Vector3 v3, Color color, Vector2 uv, Vector2 uv2)
    {
        int vertexIndex = vertices.Count;
        vertices.Add(v1);
        vertices.Add(v2);
        vertices.Add(v3);
        for (int i = 0; i < 3; i++)
        {
            colors.Add(color);
            uvs.Add(uv);
            uv2s.Add(uv2);
        }
        triangles.Add(vertexIndex);
        triangles.Add(vertexIndex + 2);
        triangles.Add(vertexIndex + 1);
    }
}
