/*
 * A Harmony prefix on CharacterInput.Sample lets the game sample input normally until the plugin
 * reports an active orbit. From then on it replaces the whole sampling step with a reset of the
 * input fields. Because Sample does not run while orbiting, these zeroed and false values are what
 * the rest of the game reads for the frame.
 */
using HarmonyLib;
using UnityEngine;

namespace ShoulderCam
{
    // While OrbitActive the game's input sampling is skipped and every input is cleared,
    // so the character neither moves, looks nor acts while the camera orbits.
    [HarmonyPatch(typeof(CharacterInput), nameof(CharacterInput.Sample))]
    internal static class OrbitInputPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(CharacterInput __instance)
        {
            // Returning true lets Sample run as usual.
            if (!ShoulderCamPlugin.OrbitActive)
            {
                return true;
            }

            // Nothing refreshes these fields while Sample is skipped, so without this they would
            // keep their values from the last sampled frame. A held state such as sprintIsPressed
            // would then keep acting as held.
            __instance.lookInput = Vector2.zero;
            __instance.movementInput = Vector2.zero;

            __instance.crouchIsPressed = false;
            __instance.crouchWasPressed = false;
            __instance.crouchToggleWasPressed = false;
            __instance.sprintIsPressed = false;
            __instance.sprintToggleIsPressed = false;
            __instance.sprintWasPressed = false;
            __instance.sprintToggleWasPressed = false;

            __instance.pauseWasPressed = false;

            // The WasPressed and WasReleased edges are cleared too; otherwise a press caught just
            // before the orbit began would be seen again on every orbiting frame.
            __instance.jumpWasPressed = false;
            __instance.jumpIsPressed = false;

            __instance.interactWasPressed = false;
            __instance.interactIsPressed = false;
            __instance.interactWasReleased = false;

            __instance.dropWasPressed = false;
            __instance.dropIsPressed = false;
            __instance.dropWasReleased = false;

            __instance.usePrimaryWasPressed = false;
            __instance.usePrimaryIsPressed = false;
            __instance.usePrimaryWasReleased = false;

            __instance.useSecondaryWasPressed = false;
            __instance.useSecondaryIsPressed = false;
            __instance.useSecondaryWasReleased = false;

            __instance.pingWasPressed = false;

            __instance.selectSlotForwardWasPressed = false;
            __instance.selectSlotBackwardWasPressed = false;
            __instance.unselectSlotWasPressed = false;
            __instance.selectBackpackWasPressed = false;

            __instance.scrollBackwardWasPressed = false;
            __instance.scrollForwardWasPressed = false;
            __instance.scrollBackwardIsPressed = false;
            __instance.scrollForwardIsPressed = false;
            __instance.scrollInput = 0f;

            __instance.emoteIsPressed = false;

            __instance.spectateLeftWasPressed = false;
            __instance.spectateRightWasPressed = false;

            __instance.pushToTalkPressed = false;
            // Returning false makes Harmony skip the original Sample for this call.
            return false;
        }
    }
}
