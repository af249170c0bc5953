using System.IO;

/// <summary>
/// The game's file access, kept in one place so that a platform with its own storage can take it
/// over. Here it is the local file system.
/// </summary>
public static class TentacleFile
{
    public static bool Exists(string path)
    {
        return File.Exists(path);
    }

    public static void Delete(string path)
    {
        File.Delete(path);
    }

    public static string ReadAllText(string path)
    {
        return File.ReadAllText(path);
    }

    public static void WriteAllText(string path, string contents)
    {
        File.WriteAllText(path, contents);
    }

    /// <summary>
    /// Called before quitting. Every write above completes before it returns, so there is nothing
    /// left to flush.
    /// </summary>
    public static void Shutdown()
    {
    }
}
