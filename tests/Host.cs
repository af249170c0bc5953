using System;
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

    protected Host()
    {
        UnityHost.Reset();
        Rewired.ReInput.Reset();
        FMODUnity.RuntimeManager.Reset();
        Application.persistentDataPath = saveDir;
        typeof(Game).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Prefabs.Register();
        Scenes.Register();
    }

    public void Dispose()
    {
        Assert.Empty(UnityHost.Exceptions);
        if (Directory.Exists(saveDir)) Directory.Delete(saveDir, true);
    }
}
