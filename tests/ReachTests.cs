/*
 * Each test settles in the default medium third-person view and checks that one of the game's
 * reaches succeeds and carries its lengthened values. It then cycles to first person without
 * moving and checks that the same reach fails.
 */
using UnityEngine;
using Xunit;

namespace ShoulderCam.Tests;

// The item (2.65 m ahead) and the wall (3.05 m ahead) are just out of the game's first-person
// reaches; from the third-person camera 2.4 m behind, the lengthened reaches get to them.
public class ReachTests
{
    private static void InSettledThirdPerson(params KeyCode[] keys)
    {
        Host.Load();
        Host.Frames(60);
        // Keys go in only on the last frame, so a reach they trigger, such as the climb, is tried
        // from the settled camera.
        Host.Frames(1, keys);
    }

    private static void InFirstPersonAtTheSameSpot(params KeyCode[] keys)
    {
        // Two presses step from medium through far to first person, and the 30 frames let the
        // blend finish.
        Host.Press(KeyCode.V);
        Host.Press(KeyCode.V);
        Host.Frames(30);
        Host.Frames(1, keys);
    }

    [Fact]
    public void Interaction_ReachesTheItemOnlyFromThirdPerson()
    {
        InSettledThirdPerson();
        Interaction interaction = Host.Local.GetComponent<Interaction>();
        Assert.NotNull(interaction.currentHovered);
        // The interaction's range and area as the game reads them while third person is on.
        Assert.Equal(2f, interaction.distance);
        Assert.Equal(0.5f, interaction.area);
        InFirstPersonAtTheSameSpot();
        Assert.Null(interaction.currentHovered);
    }

    [Fact]
    public void WallClimb_StartsOnlyFromThirdPerson()
    {
        InSettledThirdPerson(KeyCode.Space);
        CharacterClimbing climbing = Host.Local.GetComponent<CharacterClimbing>();
        Assert.True(climbing.isClimbing);
        InFirstPersonAtTheSameSpot(KeyCode.Space);
        Assert.False(climbing.isClimbing);
    }

    [Fact]
    public void ClimbingSpike_CanBePlacedOnlyFromThirdPerson()
    {
        InSettledThirdPerson();
        CharacterItems items = Host.Local.GetComponent<CharacterItems>();
        ClimbingSpikeComponent spike = Host.Local.GetComponentsInChildren<ClimbingSpikeComponent>(true)[0];
        Assert.True(items.canPlaceSpike);
        // The spike's start and preview-cutoff distances, airborne and grounded, as lengthened for
        // third person.
        Assert.Equal(new[] { 2.5f, 3f, 3.5f, 4f }, new[] { spike.climbingSpikeStartDistance, spike.climbingSpikeStartDistanceGrounded,
            spike.climbingSpikePreviewDisableDistance, spike.climbingSpikePreviewDisableDistanceGrounded });
        InFirstPersonAtTheSameSpot();
        Assert.False(items.canPlaceSpike);
    }

    [Fact]
    public void Constructable_IsValidOnlyFromThirdPerson()
    {
        InSettledThirdPerson();
        Constructable constructable = Host.Local.GetComponentsInChildren<Constructable>(true)[0];
        Assert.True(constructable.valid);
        Assert.Equal(3f, constructable.maxConstructDistance);
        InFirstPersonAtTheSameSpot();
        Assert.False(constructable.valid);
    }
}
