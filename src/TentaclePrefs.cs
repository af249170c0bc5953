using UnityEngine;

/// <summary>
/// The game's option storage, kept in one place so that a platform with its own storage can take
/// it over. Here it is Unity's PlayerPrefs.
/// </summary>
public static class TentaclePrefs
{
    public static float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }
}
