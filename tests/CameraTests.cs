using Linkoid.Peak.StableCamera;
using UnityEngine;
using Xunit;

namespace ShoulderCam.Tests;

// The character stands at the origin looking along +z, its head at (0, 1.6, 0); the camera's pivot
// is 0.25 m above the head, and it sits 0.65 m to the right of it by default.
public class CameraTests
{
    [Fact]
    public void CycleView_GoesNearMediumFarFirstPerson_BlendingOverTheTransition()
    {
        Host.Load("[1. General]\nThirdPersonByDefault = false\n");
        Host.Frames(30);
        float[] distances = { 1.7f, 2.4f, 3.8f };
        foreach (float distance in distances)
        {
            Host.Press(KeyCode.V);
            Host.Frames(120);
            Host.AssertNear(new Vector3(0.65f, 1.85f, -distance), Host.Camera.position);
        }

        // Back to first person: still on the way after 0.1 s, at the head once 0.18 s has passed.
        Host.Press(KeyCode.V);
        Host.Frames(4);
        Assert.True(Host.Camera.position.z < -0.5f);
        Host.Frames(6);
        Host.AssertNear(Host.Head, Host.Camera.position);

        Host.Press(KeyCode.V);
        Host.Frames(120);
        Host.AssertNear(new Vector3(0.65f, 1.85f, -1.7f), Host.Camera.position);
        Assert.Contains("View switched to third person (near).", Host.Log);
    }

    [Fact]
    public void TapOfTheSwapKey_SlidesTheCameraToTheOtherShoulder()
    {
        Host.Load();
        Host.Frames(60);
        Host.Frames(2, KeyCode.X);
        Host.Frames(3);
        Assert.InRange(Host.Camera.position.x, -0.6f, 0.6f);
        Host.Frames(60);
        Host.AssertNear(new Vector3(-0.65f, 1.85f, -2.4f), Host.Camera.position);
        Assert.Contains("Camera shoulder swapped to the left.", Host.Log);
    }

    [Fact]
    public void ThirdPerson_FollowsTheLook_AddsTheFovBonus_AndShowsTheBodyUntilFirstPerson()
    {
        Host.Load("[2. Camera]\nThirdPersonFovBonus = 10\n");
        HideTheBody hider = Host.Local.refs.hideTheBody;

        // Turned to look along +x, the right shoulder is towards -z.
        Host.Frames(1, new Vector2(90f, 0f));
        Host.Frames(60);
        Host.AssertNear(new Vector3(-2.4f, 1.85f, -0.65f), Host.Camera.position);
        Host.AssertNear(Vector3.right, Host.Camera.forward);
        Assert.Equal(80f, MainCamera.instance.cam.fieldOfView, 3);
        Assert.False(hider.enabled);
        Assert.True(hider.body.enabled && hider.headRend.enabled && hider.costumes[0].enabled && Host.Local.refs.playerHats[0].enabled);

        Host.Press(KeyCode.V);
        Host.Press(KeyCode.V);
        Host.Frames(30);
        Assert.Equal(70f, MainCamera.instance.cam.fieldOfView, 3);
        Assert.True(hider.enabled);
        Assert.False(hider.body.enabled || hider.headRend.enabled || hider.face.GetComponentsInChildren<Renderer>(true)[0].enabled);
    }

    [Theory]
    [InlineData("0.18")]
    [InlineData("0")]
    public void AWallBehind_PullsTheCameraInFrontOfIt_WhileTheOwnBodyIsIgnored(string radius)
    {
        Host.Load("[2. Camera]\nCollisionRadius = " + radius + "\n");
        // The pivot is inside the character's own collider, which doesn't pull the camera in.
        Host.Frames(60);
        Host.AssertNear(new Vector3(0.65f, 1.85f, -2.4f), Host.Camera.position);

        // Turned round and far, the camera would be at z = 3.8, beyond the wall's face at z = 3.05.
        Host.Frames(1, new Vector2(180f, 0f));
        Host.Press(KeyCode.V);
        Host.Frames(60);
        Assert.InRange(Host.Camera.position.z, 2.7f, 3.01f);
    }

    [Fact]
    public void GameOwnedCameras_AreLeftAsTheGameSetThem()
    {
        Host.Load();
        MainCameraMovement movement = MainCamera.instance.GetComponent<MainCameraMovement>();
        System.Action<bool>[] states =
        {
            on => movement.isGodCam = on,
            on => MainCamera.instance.camOverride = on ? movement : null,
            on => MainCameraMovement.IsSpectating = on,
            on => Host.Local.data.dead = on,
            on => Host.Local.data.fullyPassedOut = on,
        };
        foreach (System.Action<bool> set in states)
        {
            Host.Frames(60);
            Assert.True(Host.Camera.position.z < -2f);
            set(true);
            Host.Frames(1);
            Host.AssertNear(Host.Head, Host.Camera.position, 0.0001f);
            set(false);
        }
    }

    [Fact]
    public void TheOtherCameraModsBodyHider_IsPausedWhileTheBodyShows()
    {
        Host.Load();
        MainCameraBodyHider other = MainCamera.instance.gameObject.AddComponent<MainCameraBodyHider>();
        Host.Frames(30);
        Assert.False(other.enabled);
        Host.Press(KeyCode.V);
        Host.Press(KeyCode.V);
        Host.Frames(30);
        Assert.True(other.enabled);
    }
}
