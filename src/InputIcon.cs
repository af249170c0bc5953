using System;
using UnityEngine;

/// <summary>
/// The icon shown for one controller element.
/// </summary>
[Serializable]
public struct InputIcon
{
    public int InputId;

    public Sprite sprite;
}
