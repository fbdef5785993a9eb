/*
 * The plugin entry point loads the settings, applies every Harmony patch in the assembly, and then
 * reads keys each frame to drive the camera state that ShoulderCamera and the patches consult. The
 * view key steps Mode through near, medium, far and first person, remembering the last
 * third-person step. The shoulder key is timed: a tap flips ShoulderSide, while a hold past
 * OrbitHoldSeconds turns on OrbitActive until the key is released or CanUseOrbit fails. On
 * destruction the gesture is cancelled, ShoulderCamera is shut down and the patches are removed.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ShoulderCam
{
    [BepInPlugin(Guid, Name, Version)]
    public sealed class ShoulderCamPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used both as the plugin id and as the Harmony id, so UnpatchAll(Guid) in OnDestroy
        /// removes only the patches this plugin applied.
        /// </summary>
        public const string Guid = "ralrarex.shouldercam";
        public const string Name = "Shoulder Camera";
        public const string Version = "1.0.0";

        internal static ShoulderCamPlugin Instance;
        internal static ManualLogSource Log;
        internal static ModConfig Cfg;

        // FirstPerson, or near / medium / far distance behind the character.
        internal static CameraMode Mode;
        // +1 = camera over the right shoulder, -1 = camera over the left shoulder.
        internal static int ShoulderSide;
        internal static bool ThirdPerson => Mode != CameraMode.FirstPerson;

        // True while the shoulder-swap key is held long enough to orbit the camera.
        internal static bool OrbitActive { get; private set; }

        private bool _swapHeld;
        private bool _swapConsumed;
        private float _swapPressedTime;
        /// <summary>
        /// Lets TargetDistance still return a distance while Mode is FirstPerson; it never holds
        /// FirstPerson itself.
        /// </summary>
        internal static CameraMode LastThirdPersonMode = CameraMode.Medium;

        private Harmony _harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // Cfg is created first because the starting mode and shoulder below are read from it.
            Cfg = new ModConfig(Config);

            Mode = Cfg.ThirdPersonByDefault.Value ? CameraMode.Medium : CameraMode.FirstPerson;
            LastThirdPersonMode = Mode == CameraMode.FirstPerson ? CameraMode.Medium : Mode;
            ShoulderSide = Cfg.StartOnLeftShoulder.Value ? -1 : 1;

            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(ShoulderCamPlugin).Assembly);

            Log.LogInfo(Name + " v" + Version + " loaded. "
                + "View: " + ModeLabel(Mode) + ", shoulder: " + (ShoulderSide > 0 ? "right" : "left") + ". "
                + "Press " + Cfg.ToggleViewKey.Value + " to cycle near/medium/far/first, "
                + "tap " + Cfg.SwapShoulderKey.Value + " to swap shoulders, "
                + "hold " + Cfg.SwapShoulderKey.Value + " to orbit.");
        }

        private void Update()
        {
            // When the mod is switched off, any held swap key and active orbit are dropped, so
            // input is not left frozen by the orbit input patch.
            if (!Cfg.Enabled.Value)
            {
                CancelSwapGesture();
                return;
            }

            if (Input.GetKeyDown(Cfg.ToggleViewKey.Value))
            {
                // NextMode cycles Near, Medium, Far, FirstPerson and back to Near. Stepping from
                // Far to FirstPerson leaves LastThirdPersonMode at Far.
                Mode = NextMode(Mode);
                if (Mode != CameraMode.FirstPerson)
                {
                    LastThirdPersonMode = Mode;
                }
                Log.LogInfo("View switched to " + ModeLabel(Mode) + ".");
            }

            HandleSwapKey();

            // Orbit ends once the key is released or the orbit camera can no longer be used.
            if (OrbitActive)
            {
                MainCameraMovement movement = GetMovement();
                // Checked every frame, so death, the pause menu or spectating ends the orbit even
                // while the key is still held.
                if (!_swapHeld || !CanUseOrbit(movement))
                {
                    StopOrbit();
                }
            }
        }

        private void HandleSwapKey()
        {
            KeyCode swapKey = Cfg.SwapShoulderKey.Value;

            if (Input.GetKeyDown(swapKey))
            {
                _swapHeld = true;
                _swapConsumed = false;
                _swapPressedTime = Time.unscaledTime;
            }

            if (!_swapHeld)
            {
                return;
            }

            // The hold threshold decides between swapping shoulders and orbiting, so the
            // orbit only takes over once it is clearly a hold rather than a quick swap.
            if (!_swapConsumed && Time.unscaledTime - _swapPressedTime >= Cfg.OrbitHoldSeconds.Value)
            {
                // Example with the default 0.3 s: a press at 10.0 s starts the orbit on the first
                // frame at or after 10.3 s. If the key is released at 10.2 s, this branch never
                // runs and the release swaps shoulders instead.
                _swapConsumed = true;
                // The press counts as consumed even when the orbit fails to start, so its release
                // then neither swaps shoulders nor stops anything.
                if (!StartOrbit())
                {
                    Log.LogWarning("Orbit camera is not available right now.");
                }
            }

            // The second test treats the key as released once it is no longer down, even when no
            // key-up event is reported this frame. A missed release therefore cannot leave the
            // gesture stuck.
            bool released = Input.GetKeyUp(swapKey) || (!Input.GetKey(swapKey) && _swapHeld);
            if (released)
            {
                _swapHeld = false;
                if (OrbitActive)
                {
                    StopOrbit();
                }
                else if (!_swapConsumed)
                {
                    ToggleShoulder();
                }
                _swapConsumed = false;
            }
        }

        private void ToggleShoulder()
        {
            ShoulderSide = -ShoulderSide;
            Log.LogInfo("Camera shoulder swapped to the " + (ShoulderSide > 0 ? "right" : "left") + ".");
        }

        private void CancelSwapGesture()
        {
            _swapHeld = false;
            _swapConsumed = false;
            if (OrbitActive)
            {
                StopOrbit();
            }
        }

        internal static bool StartOrbit()
        {
            MainCameraMovement movement = GetMovement();
            Character local = Character.localCharacter;
            // BeginOrbit is called only when CanUseOrbit passes, and OrbitActive is set only when
            // BeginOrbit also succeeds.
            if (!CanUseOrbit(movement) || !ShoulderCamera.BeginOrbit(local, movement, Cfg))
            {
                return false;
            }

            OrbitActive = true;
            Log.LogInfo("Orbit camera enabled (holding the shoulder key).");
            return true;
        }

        internal static void StopOrbit()
        {
            // After the first call, repeat calls do nothing, so callers need not check the flag.
            if (!OrbitActive)
            {
                return;
            }
            OrbitActive = false;
            Log.LogInfo("Orbit camera disabled.");
        }

        private static bool CanUseOrbit(MainCameraMovement movement)
        {
            if (movement == null || movement.cam == null || movement.isGodCam)
            {
                return false;
            }

            Character local = Character.localCharacter;
            if (local == null || local.data == null || local.refs == null || local.refs.head == null || local.refs.ragdoll == null)
            {
                return false;
            }

            if (local.data.dead || local.data.fullyPassedOut || local.data.usingWheel)
            {
                return false;
            }

            // These game states already replace the normal gameplay camera.
            if (movement.cam.camOverride != null || MainCameraMovement.IsSpectating)
            {
                return false;
            }

            if (LoadingScreenHandler.loading || GUIManager.InPauseMenu)
            {
                return false;
            }

            return true;
        }

        private static MainCameraMovement GetMovement()
        {
            MainCamera cam = MainCamera.instance;
            return cam != null ? cam.GetComponent<MainCameraMovement>() : null;
        }

        private static CameraMode NextMode(CameraMode mode)
        {
            switch (mode)
            {
                case CameraMode.Near: return CameraMode.Medium;
                case CameraMode.Medium: return CameraMode.Far;
                case CameraMode.Far: return CameraMode.FirstPerson;
                default: return CameraMode.Near;
            }
        }

        internal static string ModeLabel(CameraMode mode)
        {
            switch (mode)
            {
                case CameraMode.Near: return "third person (near)";
                case CameraMode.Medium: return "third person (medium)";
                case CameraMode.Far: return "third person (far)";
                default: return "first person";
            }
        }

        internal static float TargetDistance(ModConfig cfg)
        {
            // Example: after stepping from Far to FirstPerson, this still returns FarDistance
            // because LastThirdPersonMode is Far.
            CameraMode mode = Mode == CameraMode.FirstPerson ? LastThirdPersonMode : Mode;
            switch (mode)
            {
                case CameraMode.Near: return cfg.NearDistance.Value;
                case CameraMode.Far: return cfg.FarDistance.Value;
                default: return cfg.Distance.Value;
            }
        }

        private void OnDestroy()
        {
            CancelSwapGesture();
            ShoulderCamera.Shutdown();
            // The null-conditional skips unpatching if Awake never created the Harmony instance.
            _harmony?.UnpatchAll(Guid);
        }
    }
}
