/*
 * Two Harmony prefixes add the camera's distance from the local character's head to climbing
 * reach. The wall-climb patch changes only the method's raycast argument, so nothing has to be
 * undone. The spike patch edits fields on a live component, so it stores the old values and a
 * changed flag in static fields. Its finalizer reads that shared state and writes the values back
 * after each UpdateClimbingSpikeUse call. Each prefix must therefore be followed by its finalizer
 * before the next call begins.
 */
using HarmonyLib;
using UnityEngine;

namespace ShoulderCam
{
    // In third person the wall-climb raycast distance is lengthened by the distance
    // between the main camera and the local character's head.
    [HarmonyPatch(typeof(CharacterClimbing), nameof(CharacterClimbing.TryToStartWallClimb))]
    internal static class ClimbCameraPatch
    {
        [HarmonyPrefix]
        private static void Prefix(CharacterClimbing __instance, ref float raycastDistance)
        {
            if (!ShoulderCamPlugin.Cfg.Enabled.Value || !ShoulderCamera.ThirdPersonActive)
            {
                return;
            }
            Character character = Character.localCharacter;
            if (character == null || character.refs == null || character.refs.head == null)
            {
                return;
            }
            // Only the local character's own climbing component is affected; other characters keep
            // the game's distance.
            if (__instance == null || __instance.GetComponent<Character>() != character)
            {
                return;
            }
            MainCamera cam = MainCamera.instance;
            if (cam == null)
            {
                return;
            }
            // Example: with the camera 2.4 m from the head, a raycastDistance of 1.5 becomes 3.9
            // for this call only, since only the argument changes.
            float headBack = Vector3.Distance(cam.transform.position, character.refs.head.transform.position);
            raycastDistance += headBack;
        }
    }

    // While the local character uses climbing spikes in third person, the spike's
    // start and preview-disable distances are lengthened by the camera-to-head
    // distance and restored once UpdateClimbingSpikeUse returns.
    [HarmonyPatch(typeof(CharacterItems), "UpdateClimbingSpikeUse")]
    internal static class ClimbSpikeRangePatch
    {
        // Original values, restored in the finalizer.
        private static ClimbingSpikeComponent _spike;
        private static float _startDistance;
        private static float _startDistanceGrounded;
        private static float _previewDistance;
        private static float _previewDistanceGrounded;
        private static bool _changed;
        private static readonly System.Reflection.FieldInfo SpikeField =
            AccessTools.Field(typeof(CharacterItems), "currentClimbingSpikeComponent");

        [HarmonyPrefix]
        private static void Prefix(CharacterItems __instance)
        {
            // Cleared first so that, if any guard below returns early, the finalizer for this same
            // call restores nothing.
            _changed = false;
            if (!ShoulderCamPlugin.Cfg.Enabled.Value || !ShoulderCamera.ThirdPersonActive)
            {
                return;
            }
            Character character = Character.localCharacter;
            if (character == null || __instance == null || __instance.GetComponent<Character>() != character)
            {
                return;
            }
            ClimbingSpikeComponent spike = SpikeField == null
                ? null
                : SpikeField.GetValue(__instance) as ClimbingSpikeComponent;
            if (spike == null)
            {
                return;
            }
            float headBack = ShoulderCamera.CameraToHeadDistance(character);
            // A distance of 1 cm or less counts as no offset, and the spike fields are left alone.
            if (headBack <= 0.01f)
            {
                return;
            }
            // All four values are read before any is overwritten. Because the finalizer restores
            // them after each call, the next prefix again reads the game's own values rather than
            // already lengthened ones.
            _spike = spike;
            _startDistance = spike.climbingSpikeStartDistance;
            _startDistanceGrounded = spike.climbingSpikeStartDistanceGrounded;
            _previewDistance = spike.climbingSpikePreviewDisableDistance;
            _previewDistanceGrounded = spike.climbingSpikePreviewDisableDistanceGrounded;
            spike.climbingSpikeStartDistance = _startDistance + headBack;
            spike.climbingSpikeStartDistanceGrounded = _startDistanceGrounded + headBack;
            spike.climbingSpikePreviewDisableDistance = _previewDistance + headBack;
            spike.climbingSpikePreviewDisableDistanceGrounded = _previewDistanceGrounded + headBack;
            _changed = true;
        }

        /// <summary>
        /// As a Harmony finalizer this runs after UpdateClimbingSpikeUse whether or not it throws.
        /// Without it the lengthened distances would persist and be added to again on the next
        /// call.
        /// </summary>
        [HarmonyFinalizer]
        private static void Finalizer()
        {
            if (!_changed)
            {
                return;
            }
            _changed = false;
            // The null check also covers a spike component that has been destroyed since the
            // prefix ran.
            if (_spike == null)
            {
                return;
            }
            _spike.climbingSpikeStartDistance = _startDistance;
            _spike.climbingSpikeStartDistanceGrounded = _startDistanceGrounded;
            _spike.climbingSpikePreviewDisableDistance = _previewDistance;
            _spike.climbingSpikePreviewDisableDistanceGrounded = _previewDistanceGrounded;
        }
    }
}
