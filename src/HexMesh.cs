using UnityEngine;

/// <summary>
/// The mesh of one grid chunk, built from its cells.
/// </summary>
public class HexMesh : MonoBehaviour
{
    public bool enableWalls;

    public void Triangulate(HexCell[] cells)
    {
    }
}
