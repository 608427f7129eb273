using System;
using System.IO;
using UnityEngine;
using Xunit;

// The Unity stand-in and the game's singletons are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on an empty stand-in scene, with src/Resources as its Resources folder and a fresh data folder.
/// </summary>
public static class TestHost
{
    public static readonly string RepoRoot = FindRepoRoot();

    public static void NewScene()
    {
        Host.Reset();
        // The objects pool is static: the last test's map instances it keeps (taken, or given back as its view was
        // destroyed) died with that scene, and a dead one handed out again leaves a map object without its model.
        ObjectsPool.instance.reset(true);
        // The device keyboard is static too: one the last test left open would take this test's typing.
        MobileKeyboard.Active = false;
        // What the prefabs carry, as the start program registers it before any prefab is loaded.
        Program.RegisterPrefabComponents();
        Host.ResourcesFolder = Path.Combine(RepoRoot, "src", "Resources");
        Host.DataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Host.DataFolder);
    }

    /// <summary>Runs frames of the given length until the condition holds; false when maxFrames ran out first.</summary>
    public static bool StepUntil(Func<bool> done, int maxFrames = 300, float deltaTime = 1f / 30f)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done()) return true;
            Host.Step(deltaTime);
        }
        return done();
    }

    static string FindRepoRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (dir != null && !File.Exists(Path.Combine(dir, "src", "Game.csproj")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }
}
