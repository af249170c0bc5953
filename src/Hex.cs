using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cell in cube coordinates, q + r + s = 0. HexGrid builds them from HexCoordinates as
/// (X, Y, Z), so s is the row.
/// </summary>
public struct Hex
{
    public readonly int q;
    public readonly int r;
    public readonly int s;

    /// <summary>
    /// Shared result buffers for Spiral and Ring. Callers clear them before each use; a caller
    /// that nests two queries keeps the outer one in hexResults2.
    /// </summary>
    public static List<Hex> hexResults = new List<Hex>();
    public static List<Hex> hexResults2 = new List<Hex>();

    static readonly Hex[] directions =
    {
        new Hex(1, 0, -1), new Hex(1, -1, 0), new Hex(0, -1, 1),
        new Hex(-1, 0, 1), new Hex(-1, 1, 0), new Hex(0, 1, -1)
    };

    public Hex(int q, int r, int s)
    {
        this.q = q;
        this.r = r;
        this.s = s;
    }

    private static Hex Add(Hex a, Hex b)
    {
        return new Hex(a.q + b.q, a.r + b.r, a.s + b.s);
    }

    private static Hex Subtract(Hex a, Hex b)
    {
        return new Hex(a.q - b.q, a.r - b.r, a.s - b.s);
    }

    private static Hex Scale(Hex a, int k)
    {
        return new Hex(a.q * k, a.r * k, a.s * k);
    }

    /// <summary>Direction 0 to 5; other values wrap.</summary>
    public static Hex Neighbor(Hex hex, int direction)
    {
        return Add(hex, directions[((direction % 6) + 6) % 6]);
    }

    public static int Distance(Hex a, Hex b)
    {
        Hex d = Subtract(a, b);
        return (Mathf.Abs(d.q) + Mathf.Abs(d.r) + Mathf.Abs(d.s)) / 2;
    }

    /// <summary>
    /// Turns hex around a centre by rotation steps of 60 degrees. Each step maps the offset
    /// (q, r, s) to (-s, -q, -r).
    /// </summary>
    public static Hex RotateLeft(Hex hex, Hex around, int rotation)
    {
        Hex d = Subtract(hex, around);
        for (int i = 0; i < rotation; i++)
        {
            d = new Hex(-d.s, -d.q, -d.r);
        }
        return Add(around, d);
    }

    /// <summary>
    /// Appends the cells at exactly radius steps from center, walking around the ring. A radius
    /// of 0 gives the centre alone.
    /// </summary>
    public static void Ring(Hex center, int radius, List<Hex> results)
    {
        if (radius <= 0)
        {
            results.Add(center);
            return;
        }

        Hex hex = Add(center, Scale(directions[4], radius));
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < radius; j++)
            {
                results.Add(hex);
                hex = Neighbor(hex, i);
            }
        }
    }

    /// <summary>
    /// Appends the centre, then every ring from 1 out to radius, so index 0 is the centre and
    /// indices 1 to 6 are its neighbours.
    /// </summary>
    public static void Spiral(Hex center, int radius, List<Hex> results)
    {
        results.Add(center);
        for (int k = 1; k <= radius; k++)
        {
            Ring(center, k, results);
        }
    }
}
