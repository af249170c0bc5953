using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is global state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh engine for each test, with the example's prefabs and scenes registered, a new save
/// folder and no Game singleton yet.
/// </summary>
public abstract class Host : IDisposable
{
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> log = new List<string>();

    /// <summary>Each test makes the same levels every run.</summary>
    const int Seed = 1;

    protected Host()
    {
        UnityHost.Reset();
        UnityEngine.Random.InitState(Seed);
        Rewired.ReInput.Reset();
        FMODUnity.RuntimeManager.Reset();
        Application.persistentDataPath = saveDir;
        typeof(Game).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Controls.Register();
        Prefabs.Register();
        Scenes.Register();
        Debug.logMessageReceived += Log;
    }

    void Log(LogType type, string text)
    {
        log.Add(text);
    }

    /// <summary>Lines as the start reads them: wait, click, set, key, hold, release, mouse, enable.</summary>
    protected static void Input(params string[] lines)
    {
        foreach (string line in lines) Program.Command(line);
    }

    protected static T Find<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    public void Dispose()
    {
        Debug.logMessageReceived -= Log;
        Assert.Empty(UnityHost.Exceptions);
        if (Directory.Exists(saveDir)) Directory.Delete(saveDir, true);
    }
}
