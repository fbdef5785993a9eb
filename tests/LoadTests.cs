/*
 * Loads the plug-in twice, once with no settings file and once with a user's, and checks what it
 * writes back, which game methods it patches, what it logs and how the loaded values steer the
 * camera.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ShoulderCam.Tests;

public class LoadTests
{
    [Fact]
    public void Load_WritesEverySettingWithItsDefault_PatchesTheGameAndLogsTheKeys()
    {
        Host.Load();

        string[] lines = File.ReadAllLines(Host.ConfigPath);
        // Every setting gets one default-value line, so counting them counts the settings.
        Assert.Equal(20, lines.Count(line => line.StartsWith("# Default value: ")));
        Assert.Contains("Enabled = true", lines);
        Assert.Contains("ToggleViewKey = V", lines);
        Assert.Contains("OrbitHoldSeconds = 0.3", lines);
        Assert.Contains("FarDistance = 3.8", lines);
        Assert.Contains("ThirdPersonGrabRangeBonus = 0.5", lines);
        Assert.Equal(6, Host.PatchedMethodCount());
        Assert.Contains("[Info   :Shoulder Camera] Shoulder Camera v1.0.0 loaded. View: third person (medium), shoulder: right. "
            + "Press V to cycle near/medium/far/first, tap X to swap shoulders, hold X to orbit.", Host.Log);
    }

    [Fact]
    public void Load_UsesTheUsersValues_ClampedToTheirRange()
    {
        // NearDistance = 20 lies above its allowed range, so the rewritten file holds 8.
        Host.Load("[1. General]\nThirdPersonByDefault = false\nStartOnLeftShoulder = true\nToggleViewKey = G\n\n[2. Camera]\nNearDistance = 20\n");

        string[] lines = File.ReadAllLines(Host.ConfigPath);
        Assert.Contains("NearDistance = 8", lines);
        Assert.Contains("View: first person, shoulder: left. Press G", Host.Log);
        Host.Frames(30);
        Host.AssertNear(Host.Head, Host.Camera.position);

        // G cycles to near, 8 m behind over the left shoulder.
        Host.Press(UnityEngine.KeyCode.G);
        Host.Frames(120);
        // x is negative for the left shoulder, and y is the head's 1.6 plus the pivot's 0.25.
        Host.AssertNear(new UnityEngine.Vector3(-0.65f, 1.85f, -8f), Host.Camera.position);
    }
}
