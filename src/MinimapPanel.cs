using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The minimap: it keeps the Minimappables to show.
/// </summary>
public class MinimapPanel : MonoBehaviour
{
    private static List<Minimappable> items = new List<Minimappable>();

    public static void Add(Minimappable item)
    {
        items.Add(item);
    }

    public static void Remove(Minimappable item)
    {
        items.Remove(item);
    }
}
