/*
 * Declares every user setting of the mod and binds each one to the BepInEx config file in its
 * constructor. Each binding supplies the default, the description and, for most numeric values, an
 * allowed range. The plugin builds one instance in Awake and keeps it in a static field. The
 * plugin and the Harmony patches then read each entry's Value when they run, so edits to an entry
 * are seen on their next read rather than fixed at load.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ShoulderCam
{
    /// <summary>
    /// Each field is readonly and assigned once in the constructor, so the entry objects never
    /// change, only their values.
    /// </summary>
    internal sealed class ModConfig
    {
        public readonly ConfigEntry<bool> Enabled;
        public readonly ConfigEntry<bool> ThirdPersonByDefault;
        public readonly ConfigEntry<bool> StartOnLeftShoulder;
        public readonly ConfigEntry<KeyCode> ToggleViewKey;
        public readonly ConfigEntry<KeyCode> SwapShoulderKey;
        /// <summary>
        /// Compared against unscaled time in the plugin's swap-key handling: a press released
        /// sooner than this swaps shoulders, and a longer one starts the orbit.
        /// </summary>
        public readonly ConfigEntry<float> OrbitHoldSeconds;

        /// <summary>
        /// Distance is the medium step, and NearDistance and FarDistance are the other two
        /// third-person steps. The plugin's TargetDistance picks one of them from the current or
        /// last third-person mode.
        /// </summary>
        public readonly ConfigEntry<float> Distance;
        public readonly ConfigEntry<float> NearDistance;
        public readonly ConfigEntry<float> FarDistance;
        public readonly ConfigEntry<float> ShoulderOffset;
        public readonly ConfigEntry<float> HeightOffset;
        public readonly ConfigEntry<float> TransitionSeconds;
        public readonly ConfigEntry<float> PositionSharpness;
        public readonly ConfigEntry<float> RotationSharpness;
        public readonly ConfigEntry<float> ShoulderSwapSharpness;
        public readonly ConfigEntry<float> CollisionRadius;
        public readonly ConfigEntry<float> ThirdPersonFovBonus;

        public readonly ConfigEntry<bool> ShowBody;

        public readonly ConfigEntry<float> ThirdPersonGrabRadius;
        public readonly ConfigEntry<float> ThirdPersonGrabRangeBonus;

        public ModConfig(ConfigFile cfg)
        {
            // Bind returns the value already stored in the config file when one exists, so the
            // defaults here apply only to settings not yet present.
            Enabled = cfg.Bind("1. General", "Enabled", true,
                "Master switch for the mod. When disabled the game's normal first-person camera is used.");
            // Awake maps true to the Medium mode and false to FirstPerson.
            ThirdPersonByDefault = cfg.Bind("1. General", "ThirdPersonByDefault", true,
                "Start in third person at the medium distance. The toggle key cycles near, medium, far, then first person.");
            // Awake turns true into a ShoulderSide of -1 and false into +1.
            StartOnLeftShoulder = cfg.Bind("1. General", "StartOnLeftShoulder", false,
                "false = camera over the right shoulder, so the character appears on the left of the screen (GTA/RDR style). "
                + "true = camera over the left shoulder, so the character appears on the right.");
            ToggleViewKey = cfg.Bind("1. General", "ToggleViewKey", KeyCode.V,
                "Key that cycles third-person near, third-person medium, third-person far, then first person.");
            SwapShoulderKey = cfg.Bind("1. General", "SwapShoulderKey", KeyCode.X,
                "Key that swaps the camera to the other shoulder. Tap it to swap; hold it to orbit the camera around the character.");
            // Where a range is given, BepInEx clamps values outside it, so code reading these
            // entries can rely on the bounds.
            OrbitHoldSeconds = cfg.Bind("1. General", "OrbitHoldSeconds", 0.3f,
                new ConfigDescription("How long the shoulder-swap key must be held before the orbit camera activates. "
                + "Shorter presses swap shoulders instead.",
                    new AcceptableValueRange<float>(0.1f, 1f)));

            Distance = cfg.Bind("2. Camera", "Distance", 2.4f,
                new ConfigDescription("Third-person medium camera distance behind the character, in metres.",
                    new AcceptableValueRange<float>(0.5f, 8f)));
            // The ranges overlap, so nothing keeps NearDistance below Distance or Distance below
            // FarDistance; the value configured for a mode is used as it is.
            NearDistance = cfg.Bind("2. Camera", "NearDistance", 1.7f,
                new ConfigDescription("Third-person near camera distance behind the character, in metres.",
                    new AcceptableValueRange<float>(0.5f, 8f)));
            FarDistance = cfg.Bind("2. Camera", "FarDistance", 3.8f,
                new ConfigDescription("Third-person far camera distance behind the character, in metres.",
                    new AcceptableValueRange<float>(0.5f, 10f)));
            ShoulderOffset = cfg.Bind("2. Camera", "ShoulderOffset", 0.65f,
                new ConfigDescription("How far the camera is offset to the side of the character, in metres. "
                + "Larger values push the character farther off-centre.",
                    new AcceptableValueRange<float>(0.0f, 2f)));
            // The range goes below zero, so the pivot can also sit under the head.
            HeightOffset = cfg.Bind("2. Camera", "HeightOffset", 0.25f,
                new ConfigDescription("Vertical offset of the camera pivot above the character's head, in metres.",
                    new AcceptableValueRange<float>(-0.75f, 1.5f)));
            // The lower bound keeps the blend time above zero.
            TransitionSeconds = cfg.Bind("2. Camera", "TransitionSeconds", 0.18f,
                new ConfigDescription("Time it takes to blend between first person and third person, and to ease into orbit mode.",
                    new AcceptableValueRange<float>(0.01f, 2f)));
            PositionSharpness = cfg.Bind("2. Camera", "PositionSharpness", 16f,
                new ConfigDescription("How quickly the third-person camera follows the character. "
                + "Higher is snappier, lower is floatier.",
                    new AcceptableValueRange<float>(1f, 100f)));
            RotationSharpness = cfg.Bind("2. Camera", "RotationSharpness", 28f,
                new ConfigDescription("How quickly the camera aligns with the aim direction. Higher is snappier, lower is smoother.",
                    new AcceptableValueRange<float>(1f, 100f)));
            ShoulderSwapSharpness = cfg.Bind("2. Camera", "ShoulderSwapSharpness", 14f,
                new ConfigDescription("How quickly the camera slides from one shoulder to the other.",
                    new AcceptableValueRange<float>(1f, 100f)));
            CollisionRadius = cfg.Bind("2. Camera", "CollisionRadius", 0.18f,
                new ConfigDescription("Radius of the sphere used to keep the camera out of walls and terrain. "
                + "Set to 0 to use a plain raycast.",
                    new AcceptableValueRange<float>(0f, 1f)));
            ThirdPersonFovBonus = cfg.Bind("2. Camera", "ThirdPersonFovBonus", 0f,
                new ConfigDescription("Extra field of view while in third person or orbit mode. 0 keeps the game's normal FOV.",
                    new AcceptableValueRange<float>(0f, 30f)));

            ShowBody = cfg.Bind("3. Appearance", "ShowBody", true,
                "Show the local character's body and head while in third person or orbit mode.");

            // Unlike the range bonus, this is not added to anything. While the interaction patch
            // is active it replaces the interaction area outright, and the saved area is restored
            // afterwards.
            ThirdPersonGrabRadius = cfg.Bind("4. Interaction", "ThirdPersonGrabRadius", 0.8f,
                new ConfigDescription("Radius of the item/interaction sphere in third person. "
                + "The game's first-person radius is 0.5. Higher values make small or slightly off-centre items easier to grab.",
                    new AcceptableValueRange<float>(0.1f, 2f)));
            // Added on top of the camera-to-head distance. With the default 0.5 and the camera 2.4
            // m from the head, a base reach of 2 m becomes 4.9 m.
            ThirdPersonGrabRangeBonus = cfg.Bind("4. Interaction", "ThirdPersonGrabRangeBonus", 0.5f,
                new ConfigDescription("Extra interaction reach in third person, in metres, after compensating for the camera being behind the character. "
                + "The game's normal reach is 2 m.",
                    new AcceptableValueRange<float>(0f, 3f)));
        }
    }
}
