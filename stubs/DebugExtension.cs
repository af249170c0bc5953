// Stand-in for DebugExtension, a third-party gizmo helper: its drawing calls draw nothing.
using UnityEngine;

public static class DebugExtension
{
    public static void DrawCircle(Vector3 position, float radius = 1f) { }
    public static void DrawCircle(Vector3 position, Color color, float radius = 1f) { }
    public static void DrawPoint(Vector3 position, float scale = 1f) { }
}
