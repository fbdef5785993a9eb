/*
 * A Harmony prefix on Constructable.Update adds the camera-to-head distance to the held
 * constructable's maxConstructDistance, and a finalizer puts the saved value back after Update.
 * Because of that restore the lengthening never accumulates across frames. The prefix and
 * finalizer share the static instance, base value and changed flag.
 */
using HarmonyLib;

namespace ShoulderCam
{
    // While the local character holds a constructable in third person, its
    // maxConstructDistance is lengthened by the camera-to-head distance for the
    // duration of Update and restored afterwards.
    [HarmonyPatch(typeof(Constructable), "Update")]
    internal static class ConstructableRangePatch
    {
        private static Constructable _constructable;
        private static float _baseDistance;
        private static bool _changed;

        [HarmonyPrefix]
        private static void Prefix(Constructable __instance)
        {
            _changed = false;
            if (!ShoulderCamPlugin.Cfg.Enabled.Value || !ShoulderCamera.ThirdPersonActive)
            {
                return;
            }
            Character character = Character.localCharacter;
            // Only a constructable held by the local character is changed.
            if (character == null || __instance == null || __instance.holderCharacter != character)
            {
                return;
            }
            float headBack = ShoulderCamera.CameraToHeadDistance(character);
            if (headBack <= 0.01f)
            {
                return;
            }
            _constructable = __instance;
            _baseDistance = __instance.maxConstructDistance;
            // Example: a base of 4 m with the camera 2.4 m from the head gives 6.4 m during this
            // Update.
            __instance.maxConstructDistance = _baseDistance + headBack;
            _changed = true;
        }

        [HarmonyFinalizer]
        private static void Finalizer()
        {
            if (!_changed)
            {
                return;
            }
            _changed = false;
            if (_constructable != null)
            {
                _constructable.maxConstructDistance = _baseDistance;
            }
        }
    }
}
