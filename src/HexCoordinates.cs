using System;
using UnityEngine;

/// <summary>
/// Cube coordinates of a cell. X is the axial column, Z the row, and Y = -X - Z. The square grid
/// that HexGrid stores is offset: odd rows are shifted half a cell right.
/// </summary>
[Serializable]
public struct HexCoordinates
{
    [SerializeField]
    private int x, z;

    public int X { get { return x; } }

    public int Y { get { return -x - z; } }

    public int Z { get { return z; } }

    public HexCoordinates(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public static HexCoordinates FromSquareGrid(int x, int z)
    {
        return new HexCoordinates(x - z / 2, z);
    }

    public static void ToSquareGrid(HexCoordinates coordinates, out int x, out int z)
    {
        x = coordinates.X + coordinates.Z / 2;
        z = coordinates.Z;
    }

    /// <summary>
    /// The cell holding a point of the grid's local, unshifted frame. The fractional cube
    /// coordinates are rounded, and the component that rounded furthest is rebuilt from the other
    /// two.
    /// </summary>
    public static HexCoordinates FromPosition(Vector3 position)
    {
        float x = position.x / (HexMetrics.innerRadius * 2f);
        float y = -x;
        float offset = position.z / (HexMetrics.outerRadius * 3f);
        x -= offset;
        y -= offset;

        int iX = Mathf.RoundToInt(x);
        int iY = Mathf.RoundToInt(y);
        int iZ = Mathf.RoundToInt(-x - y);

        if (iX + iY + iZ != 0)
        {
            float dX = Mathf.Abs(x - iX);
            float dY = Mathf.Abs(y - iY);
            float dZ = Mathf.Abs(-x - y - iZ);

            if (dX > dY && dX > dZ)
            {
                iX = -iY - iZ;
            }
            else if (dZ > dY)
            {
                iZ = -iX - iY;
            }
        }

        return new HexCoordinates(iX, iZ);
    }
}
