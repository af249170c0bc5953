using UnityEngine;

/// <summary>
/// The size of a pointy-topped hex cell: outerRadius is centre to corner, innerRadius centre to
/// edge.
/// </summary>
public static class HexMetrics
{
    public const float outerRadius = 1.5f;

    public const float innerRadius = outerRadius * 0.866025404f;
}
