using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point in cube coordinates that need not be a cell centre, used to draw lines between cells.
/// </summary>
public struct FractionalHex
{
    public readonly float q;
    public readonly float r;
    public readonly float s;

    public FractionalHex(float q, float r, float s)
    {
        this.q = q;
        this.r = r;
        this.s = s;
    }

    /// <summary>The nearest cell: the component that rounded furthest is rebuilt from the others.</summary>
    private Hex HexRound()
    {
        int qi = Mathf.RoundToInt(q);
        int ri = Mathf.RoundToInt(r);
        int si = Mathf.RoundToInt(s);
        float q_diff = Mathf.Abs(qi - q);
        float r_diff = Mathf.Abs(ri - r);
        float s_diff = Mathf.Abs(si - s);

        if (q_diff > r_diff && q_diff > s_diff)
        {
            qi = -ri - si;
        }
        else if (r_diff > s_diff)
        {
            ri = -qi - si;
        }
        else
        {
            si = -qi - ri;
        }
        return new Hex(qi, ri, si);
    }

    private static FractionalHex HexLerp(FractionalHex a, FractionalHex b, float t)
    {
        return new FractionalHex(a.q * (1f - t) + b.q * t, a.r * (1f - t) + b.r * t, a.s * (1f - t) + b.s * t);
    }

    /// <summary>
    /// Appends every cell on the line from a to b, both ends included, one per step of the hex
    /// distance. The list is not cleared first. The ends are nudged by a tiny amount so that
    /// points on a cell edge round the same way every time.
    /// </summary>
    public static void HexLinedraw(Hex a, Hex b, List<Hex> results)
    {
        int N = Hex.Distance(a, b);
        FractionalHex a_nudge = new FractionalHex(a.q + 1e-06f, a.r + 1e-06f, a.s - 2e-06f);
        FractionalHex b_nudge = new FractionalHex(b.q + 1e-06f, b.r + 1e-06f, b.s - 2e-06f);
        float step = 1f / Mathf.Max(N, 1);
        for (int i = 0; i <= N; i++)
        {
            results.Add(HexLerp(a_nudge, b_nudge, step * i).HexRound());
        }
    }
}
