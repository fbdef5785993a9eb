using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using ShoulderCam;
using UnityEngine;
using Xunit;

// The tests share the engine's, the game's and the plug-in's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShoulderCam.Tests;

/// <summary>Does the host's part, as the example does: loads the plug-in, starts a run, plays frames.</summary>
internal static class Host
{
    public static readonly string ConfigPath = Path.GetFullPath("BepInEx/config/ralrarex.shouldercam.cfg");
    private static BaseUnityPlugin _plugin;
    private static StringWriter _log;

    public static string Log => _log.ToString();
    public static Transform Camera => MainCamera.instance.transform;
    public static Character Local => Character.localCharacter;
    public static Vector3 Head => Local.refs.head.transform.position;

    /// <summary>Unloads the last test's plug-in, writes the settings file, loads the plug-in and starts a run.</summary>
    public static BaseUnityPlugin Load(string settings = null)
    {
        if (_plugin != null) UnityEngine.Object.Destroy(_plugin.gameObject);
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.Delete(ConfigPath);
        if (settings != null) File.WriteAllText(ConfigPath, settings);
        _log = new StringWriter();
        Console.SetOut(_log);
        _plugin = Chainloader.LoadPlugins(typeof(ShoulderCamPlugin).Assembly).Single();
        GameHandler.StartRun();
        return _plugin;
    }

    public static void Frames(int count, params KeyCode[] keys) => Frames(count, Vector2.zero, keys);

    public static void Frames(int count, Vector2 mouse, params KeyCode[] keys)
    {
        for (int i = 0; i < count; i++) Engine.Step(keys, mouse);
    }

    /// <summary>Presses a key for one frame and lets it go.</summary>
    public static void Press(KeyCode key)
    {
        Frames(1, key);
        Frames(1);
    }

    public static int PatchedMethodCount()
    {
        return Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains(ShoulderCamPlugin.Guid));
    }

    public static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected ({expected.x}, {expected.y}, {expected.z}), got ({actual.x}, {actual.y}, {actual.z})");
    }
}
