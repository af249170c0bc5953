using UnityEngine;

/// <summary>
/// The game's own log lines, written to the Unity log.
/// </summary>
public static class Log
{
    public static void Write(string message)
    {
        Debug.Log(message);
    }

    public static void Format(string format, params object[] args)
    {
        Debug.Log(string.Format(format, args));
    }
}
