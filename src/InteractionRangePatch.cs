using HarmonyLib;

namespace ShoulderCam
{
    // In third person the interaction raycast distance is lengthened by the
    // camera-to-head distance plus the configured range bonus, and the interaction
    // area is set to the configured grab radius. Both are restored after
    // DoInteractableRaycasts returns.
    [HarmonyPatch(typeof(Interaction), "DoInteractableRaycasts")]
    internal static class InteractionRangePatch
    {
        // The interaction component's base values are cached once per instance, so
        // the editable distance and area can be restored after every frame.
        private static int _instanceId = int.MinValue;
        private static Interaction _instance;
        private static float _baseDistance;
        private static float _baseArea;
        private static bool _changed;

        [HarmonyPrefix]
        private static void Prefix(Interaction __instance)
        {
            _changed = false;
            if (!ShoulderCamPlugin.Cfg.Enabled.Value || !ShoulderCamera.ThirdPersonActive)
            {
                return;
            }
            Character character = Character.localCharacter;
            if (character == null || __instance == null)
            {
                return;
            }
            float headBack = ShoulderCamera.CameraToHeadDistance(character);
            if (headBack <= 0.01f)
            {
                return;
            }
            // The base values are read only when the instance changes. Reading them every frame
            // would pick up values this patch had already lengthened if a restore were ever
            // missed.
            int id = __instance.GetInstanceID();
            if (_instanceId != id)
            {
                _instanceId = id;
                _baseDistance = __instance.distance;
                _baseArea = __instance.area;
            }
            _instance = __instance;
            // Example: a base of 2 m, with the camera 2.4 m behind the head and a 0.5 m bonus,
            // gives 4.9 m.
            __instance.distance = _baseDistance + headBack + ShoulderCamPlugin.Cfg.ThirdPersonGrabRangeBonus.Value;
            // The area is replaced, not added to, so it equals the configured radius whatever the
            // base value is.
            __instance.area = ShoulderCamPlugin.Cfg.ThirdPersonGrabRadius.Value;
            _changed = true;
        }

        [HarmonyFinalizer]
        private static void Finalizer()
        {
            // With nothing changed this call, the cached base values are left alone.
            if (!_changed || _instance == null)
            {
                return;
            }
            _changed = false;
            _instance.distance = _baseDistance;
            _instance.area = _baseArea;
        }
    }
}
