using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Small helpers shared by the game's scripts.
/// </summary>
public static class Util
{
    /// <summary>
    /// Flags for objects that scripts spawn as part of another object, such as a skin's model in
    /// edit mode, so they are never saved into the scene.
    /// </summary>
    public static HideFlags HideFlags
    {
        get { return HideFlags.DontSave; }
    }

    /// <summary>An angle in radians, 0 to 2π.</summary>
    public static float RandomAngle()
    {
        return Random.Range(0f, Mathf.PI * 2f);
    }

    /// <summary>The point at angle (radians) on a circle of radius around the origin, on the XZ plane.</summary>
    public static Vector3 PointOnCircle(float radius, float angle)
    {
        return new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
    }

    /// <summary>True when point lies within radius of center, measured on the XZ plane.</summary>
    public static bool PointInCircle(Vector3 center, float radius, Vector3 point)
    {
        float dx = point.x - center.x;
        float dz = point.z - center.z;
        return dx * dx + dz * dz <= radius * radius;
    }

    /// <summary>A random point on a circle of radius around the origin, on the XZ plane.</summary>
    public static Vector3 RandomOnXZCircle(float radius)
    {
        return PointOnCircle(radius, RandomAngle());
    }

    /// <summary>A random point at a distance from minRadius to maxRadius from the origin, on the XZ plane.</summary>
    public static Vector3 RandomOnXZCircleRange(float minRadius, float maxRadius)
    {
        return PointOnCircle(Random.Range(minRadius, maxRadius), RandomAngle());
    }

    /// <summary>Shuffles the list in place.</summary>
    public static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    /// <summary>A colour from 0xRRGGBBAA.</summary>
    public static Color ColorFromUInt32(uint rgba)
    {
        return new Color(
            ((rgba >> 24) & 0xff) / 255f,
            ((rgba >> 16) & 0xff) / 255f,
            ((rgba >> 8) & 0xff) / 255f,
            (rgba & 0xff) / 255f);
    }

    /// <summary>The first transform named name below parent, depth first, or null.</summary>
    public static Transform FindRecursive(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child;
            }

            Transform found = FindRecursive(child, name);
            if (found)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Clears the UI selection and selects go, so controller navigation starts from it.
    /// </summary>
    public static void ResetSelectedGameObject(GameObject go)
    {
        if (EventSystem.current)
        {
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(go);
        }
    }

    /// <summary>Immediately in edit mode, where the frame never ends; at the end of the frame in play.</summary>
    public static void Destroy(Object obj)
    {
        if (Application.isPlaying)
        {
            Object.Destroy(obj);
        }
        else
        {
            Object.DestroyImmediate(obj);
        }
    }

    /// <summary>The controller that key hints should show, the one the player used last.</summary>
    public static Controller GetLastControllerForKeyHints(Player player)
    {
        return player.controllers.GetLastActiveController();
    }
}
