using HarmonyLib;

namespace ShoulderCam
{
    [HarmonyPatch(typeof(MainCameraMovement), "LateUpdate")]
    internal static class MainCameraPatch
    {
        // Runs after the game has resolved its own camera target this frame, then overrides it.
        [HarmonyPostfix]
        private static void Postfix(MainCameraMovement __instance)
        {
            // Applied after the game's LateUpdate so the override is what is rendered this frame.
            ShoulderCamera.Apply(__instance);
        }
    }
}
