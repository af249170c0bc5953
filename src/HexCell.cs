using System;
using UnityEngine;

/// <summary>
/// Plain serializable per-tile data, so cells serialize as fields of whatever object holds them.
/// </summary>
[Serializable]
public class HexCell
{
    public Vector3 localPosition;
    public float height;
    public HexCoordinates coordinates;
    public Color color;
    public Vector2 uv;
    public Vector2 walluv;
    /* for build objects, an additional tile cannot be built here */
    public bool constructionBlocked;
    /* for static obstacles like a large tree that are solid forever */
    public bool navBlocked;
    /* hard block solid to flag as 'do not spawn', can coexist with constructionBlocked */
    public bool enviroBlock;
    /* prefabs are spawned (and block nav) */
    public bool hasDecor;
    public bool revealed;
    /// <summary>
    /// Starts at -1, which is never a valid non-negative distance.
    /// </summary>
    public int walldistance = -1;
    public int wallmask;
    public bool tile_wall_distance_gradient;
}
