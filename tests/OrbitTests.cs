/*
 * Drives the orbit that holding the swap key starts. It turns the camera by the game's mouse
 * settings while the character's look, place and pause menu stay put. It is refused while paused,
 * and it ends on a loading screen, when the master switch goes off or when the plug-in is
 * destroyed, never counting as a swap.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace ShoulderCam.Tests;

public class OrbitTests
{
    /// <summary>
    /// Counts literal occurrences in the log; Escape keeps the text's dots and brackets from acting
    /// as pattern syntax.
    /// </summary>
    private static int Count(string text) => Regex.Matches(Host.Log, Regex.Escape(text)).Count;

    [Fact]
    public void HoldingTheSwapKey_OrbitsByTheGamesLookSettings_WithTheCharacterFrozen()
    {
        Host.Load();
        GameHandler.Instance.SettingsHandler.GetSetting<MouseSensitivitySetting>().Value = 0.5f;
        GameHandler.Instance.SettingsHandler.GetSetting<InvertXSetting>().Value = Zorro.Settings.OffOnMode.ON;
        Host.Frames(60);
        Host.Frames(40, KeyCode.X);
        Assert.Contains("Orbit camera enabled (holding the shoulder key).", Host.Log);

        // 10 frames of 30 degrees, halved and inverted: the camera goes 150 degrees round the pivot.
        Host.Frames(10, new Vector2(30f, 0f), KeyCode.X, KeyCode.W, KeyCode.Space, KeyCode.Escape);
        // atan2(0.65, -2.4) is about 164.8 degrees, the settled camera's bearing from the pivot;
        // 150 less is about 14.8, so the camera ends near (0.62, 1.85, 2.32), 2.4 m out rather
        // than the 2.49 m of the shoulder offset.
        float yaw = Mathf.Atan2(0.65f, -2.4f) - 150f * Mathf.Deg2Rad;
        Host.AssertNear(new Vector3(Mathf.Sin(yaw) * 2.4f, 1.85f, Mathf.Cos(yaw) * 2.4f), Host.Camera.position);
        Host.AssertNear(Vector3.forward, Host.Local.data.lookDirection, 0.0001f);
        Host.AssertNear(Vector3.zero, Host.Local.transform.position, 0.0001f);
        Assert.False(GUIManager.InPauseMenu);

        // One frame without X lets the key go, which ends the orbit and returns the camera to the
        // shoulder.
        Host.Frames(1);
        Assert.Contains("Orbit camera disabled.", Host.Log);
        Host.Frames(60);
        Host.AssertNear(new Vector3(0.65f, 1.85f, -2.4f), Host.Camera.position);
        Assert.DoesNotContain("swapped", Host.Log);
    }

    [Fact]
    public void Orbit_IsRefusedWhereTheGameCantUseIt_AndEndsWhenTheGameCantAnyMore()
    {
        Host.Load();
        Host.Press(KeyCode.Escape);
        Assert.True(GUIManager.InPauseMenu);
        Host.Frames(40, KeyCode.X);
        Host.Frames(1);
        Assert.Contains("[Warning:Shoulder Camera] Orbit camera is not available right now.", Host.Log);
        Assert.DoesNotContain("Orbit camera enabled", Host.Log);
        Assert.DoesNotContain("swapped", Host.Log);

        Host.Press(KeyCode.Escape);
        Host.Frames(40, KeyCode.X);
        Assert.Contains("Orbit camera enabled", Host.Log);
        // Raising the game's loading flag ends the orbit within one frame, though X is still held.
        LoadingScreenHandler.loading = true;
        Host.Frames(1, KeyCode.X);
        Assert.Contains("Orbit camera disabled.", Host.Log);
    }

    [Fact]
    public void MasterSwitchOff_LeavesTheGameAlone_AndDropsAnOrbitUnderWay()
    {
        BepInEx.BaseUnityPlugin plugin = Host.Load("[1. General]\nEnabled = false\n");
        Host.Frames(40, new Vector2(1f, 0f), KeyCode.X);
        Host.AssertNear(Host.Head, Host.Camera.position, 0.0001f);
        // With the plug-in off, 1 degree of mouse per frame for 40 frames turns the character
        // itself: (sin 40°, 0, cos 40°) is about (0.64, 0, 0.77).
        Host.AssertNear(new Vector3(Mathf.Sin(40f * Mathf.Deg2Rad), 0f, Mathf.Cos(40f * Mathf.Deg2Rad)), Host.Local.data.lookDirection);
        Assert.Null(Host.Local.GetComponent<Interaction>().currentHovered);
        Assert.DoesNotContain("Orbit", Host.Log);

        File.WriteAllText(Host.ConfigPath, "[1. General]\nEnabled = true\n");
        plugin.Config.Reload();
        // One frame without X ends the earlier hold, so the next 40 frames begin a fresh one.
        Host.Frames(1);
        Host.Frames(40, KeyCode.X);
        Assert.Contains("Orbit camera enabled", Host.Log);
        File.WriteAllText(Host.ConfigPath, "[1. General]\nEnabled = false\n");
        plugin.Config.Reload();
        Host.Frames(1, KeyCode.X);
        Assert.Contains("Orbit camera disabled.", Host.Log);
        Host.AssertNear(Host.Head, Host.Camera.position, 0.0001f);

        // Switched on again with the key still held, neither the orbit nor a swap comes back.
        File.WriteAllText(Host.ConfigPath, "[1. General]\nEnabled = true\n");
        plugin.Config.Reload();
        Host.Frames(40, KeyCode.X);
        Host.Frames(1);
        // Only the orbit from before the second switch-off was logged.
        Assert.Equal(1, Count("Orbit camera enabled"));
        Assert.DoesNotContain("swapped", Host.Log);
    }

    [Fact]
    public void Unload_EndsTheOrbit_GivesTheBodyBack_AndRemovesThePatches()
    {
        BepInEx.BaseUnityPlugin plugin = Host.Load();
        HideTheBody hider = Host.Local.refs.hideTheBody;
        Host.Frames(60);
        Host.Frames(40, KeyCode.X);
        Assert.False(hider.enabled);

        // Destroying the component ends the orbit, hands HideTheBody back enabled so it hides the
        // body again, and removes all of the plug-in's patches.
        Object.Destroy(plugin);
        Assert.Contains("Orbit camera disabled.", Host.Log);
        Assert.True(hider.enabled);
        Assert.False(hider.body.enabled);
        Assert.Equal(0, Host.PatchedMethodCount());

        Host.Frames(1, new Vector2(10f, 0f), KeyCode.X);
        Host.AssertNear(Host.Head, Host.Camera.position, 0.0001f);
        Assert.True(Host.Local.data.lookDirection.x > 0.1f);
    }
}
