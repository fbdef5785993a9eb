/*
 * Repositions the main camera on each call to Apply, either as a smoothed shoulder view behind the
 * look direction or as a free orbit around the head that BeginOrbit seeds and ApplyOrbit advances
 * from look input. Apply first restores the normal view and resets state whenever the mod is off,
 * the game's special cameras are in use, or the character is dead or passed out. Both paths pull
 * the camera toward the head when geometry blocks it, and add the configured FOV bonus to whatever
 * FOV the camera already has. All state is static and tied to the current character and camera
 * instance ids. The body is shown through the game's HideTheBody via reflection, and a
 * StableCamera body hider found by type name is paused at the same time.
 */
using System.Reflection;
using Zorro.Settings;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ShoulderCam;

internal static class ShoulderCamera
{
    /// <summary>
    /// Shared buffer for the non-alloc casts; a cast considers at most 16 hits and drops any beyond
    /// that.
    /// </summary>
    private static readonly RaycastHit[] Hits = new RaycastHit[16];
    /// <summary>
    /// Gap kept in front of a blocking surface, and also the closest the camera may come to the
    /// pivot after a hit.
    /// </summary>
    private const float Padding = 0.05f;
    /// <summary>
    /// Pitch limit in radians, about 83 degrees, so orbit never looks straight up or down, where
    /// LookRotation with a world-up vector has no stable roll.
    /// </summary>
    private const float MaxOrbitPitch = 1.45f;

    /// <summary>
    /// Default value, overwritten by ReadOrbitSettings when the game's sensitivity setting can be
    /// read.
    /// </summary>
    private static float _orbitSensitivity = 2f;
    /// <summary>
    /// Radians in [0, 2π), measured from +Z toward +X to match Atan2(x, z).
    /// </summary>
    private static float _orbitYaw;
    private static float _orbitPitch;
    /// <summary>
    /// Orbit radius, never below 0.5.
    /// </summary>
    private static float _orbitDistance;
    private static bool _orbitInvertX;
    private static bool _orbitInvertY;
    private static Vector3 _orbitStartPos;
    private static Quaternion _orbitStartRot;
    /// <summary>
    /// True when orbit began with the camera within 0.5 of the pivot; it delays showing the body
    /// and eases in the FOV bonus.
    /// </summary>
    private static bool _orbitFromFirstPerson;
    /// <summary>
    /// Orbit ease-in progress, from 0 to 1.
    /// </summary>
    private static float _orbitEntry;
    private static Vector3 _smoothPos;
    private static Quaternion _smoothRot;
    /// <summary>
    /// 0 is first-person and 1 is full third-person; it moves linearly over TransitionSeconds.
    /// </summary>
    private static float _blend;
    /// <summary>
    /// Eased toward ShoulderSide and multiplied by ShoulderOffset, so a swap slides the camera
    /// sideways instead of jumping.
    /// </summary>
    private static float _shoulder = 1f;
    private static bool _hasState;
    /// <summary>
    /// int.MinValue means no character or camera is recorded.
    /// </summary>
    private static int _localId = int.MinValue;
    private static int _movementId = int.MinValue;
    /// <summary>
    /// Cleared at the start of every Apply and set only at the end of the shoulder path, so it
    /// stays false during orbit.
    /// </summary>
    internal static bool ThirdPersonActive { get; private set; }
    internal static float CameraToHeadDistance(Character local)
    {
        MainCamera main = MainCamera.instance;
        // Returns 0 when the camera, character or head is missing, so 0 can also mean unknown.
        if (main == null || local == null || local.refs == null || local.refs.head == null) return 0f;
        return Vector3.Distance(main.transform.position, local.refs.head.transform.position);
    }

    internal static void Shutdown()
    {
        ResetState();
    }

    /// <summary>Begins free-orbit around the character's head.</summary>
    internal static bool BeginOrbit(Character local, MainCameraMovement movement, ModConfig cfg)
    {
        // Returns false without changing any state when a needed reference is missing.
        if (local == null || local.refs == null || local.refs.head == null
            || local.refs.ragdoll == null || movement == null) return false;

        Vector3 pivot = local.refs.head.transform.position + Vector3.up * cfg.HeightOffset.Value;
        Vector3 start = movement.transform.position;
        Vector3 toStart = start - pivot;
        float startDistance = toStart.magnitude;
        // Within 0.5 of the pivot counts as first-person; this also keeps the later division from
        // using a near-zero distance.
        _orbitFromFirstPerson = startDistance < 0.5f;
        _orbitStartPos = movement.transform.position;
        _orbitStartRot = movement.transform.rotation;
        _orbitEntry = 0f;
        if (_orbitFromFirstPerson)
        {
            // From first-person, start behind the head on the horizontal look axis.
            Vector3 forward = movement.transform.forward;
            Vector3 horizontal = new Vector3(forward.x, 0f, forward.z);
            // Looking straight up or down leaves no horizontal part, so world forward is used
            // instead.
            if (horizontal.sqrMagnitude < 0.000001f) horizontal = Vector3.forward;
            horizontal.Normalize();
            Vector3 direction = -horizontal;
            // Example: looking along +Z gives direction (0, 0, -1) and yaw = Atan2(0, -1) = π,
            // which places the camera behind the head.
            _orbitYaw = Mathf.Atan2(direction.x, direction.z);
            _orbitPitch = 0f;
        }
        else
        {
            Vector3 direction = toStart / startDistance;
            _orbitYaw = Mathf.Atan2(direction.x, direction.z);
            // Example: a camera 1 above the pivot at distance 2 has y = 0.5, so pitch = asin(0.5)
            // ≈ 0.52 rad.
            _orbitPitch = Mathf.Asin(Mathf.Clamp(direction.y, -1f, 1f));
        }
        // Atan2 returns values in (-π, π]; Repeat maps them into [0, 2π), so -π/2 becomes 3π/2.
        _orbitYaw = Mathf.Repeat(_orbitYaw, Mathf.PI * 2f);
        _orbitPitch = Mathf.Clamp(_orbitPitch, -MaxOrbitPitch, MaxOrbitPitch);
        _orbitDistance = Mathf.Max(0.5f, ShoulderCamPlugin.TargetDistance(cfg));
        _localId = local.GetInstanceID();
        _movementId = movement.GetInstanceID();
        _hasState = true;
        // Ids are recorded and the blend is set to full, so returning to the shoulder path resumes
        // from a third-person blend instead of resetting.
        _blend = 1f;
        _smoothPos = movement.transform.position;
        _smoothRot = movement.transform.rotation;
        // Game settings are read once when orbit starts, not on every call.
        ReadOrbitSettings();
        // Starting from first-person keeps the body hidden at first; ApplyOrbit shows it once the
        // ease-in passes 0.4.
        bool show = cfg.ShowBody.Value && !_orbitFromFirstPerson;
        SetBodyVisible(local, show, cfg);
        SetStableCameraBodyHider(movement, show);
        return true;
    }

    internal static void Apply(MainCameraMovement movement)
    {
        ModConfig cfg = ShoulderCamPlugin.Cfg;
        Character local = Character.localCharacter;
        // Reset before any early return, so only a completed shoulder path can set it again.
        ThirdPersonActive = false;
        if (!cfg.Enabled.Value || movement == null || local == null
            || local.data == null || local.refs == null || local.refs.ragdoll == null || local.refs.head == null)
        {
            ResetState();
            return;
        }

        // Let god cam, cut scenes and death cameras work normally.
        if (movement.isGodCam || movement.cam.camOverride != null
            || MainCameraMovement.IsSpectating || local.data.dead || local.data.fullyPassedOut)
        {
            ResetState();
            return;
        }

        // Orbit skips the shoulder smoothing and blend entirely.
        if (ShoulderCamPlugin.OrbitActive)
        {
            ApplyOrbit(local, movement, cfg);
            return;
        }

        CharacterData data = local.data;
        // A zero delta is raised to 0.0001, so every smoothing step still advances a little.
        float dt = Mathf.Max(Time.deltaTime, 0.0001f);

        // Must run before _blend and _shoulder are used, so a new character or camera starts from
        // the current pose.
        ResetForNewCharacter(local, movement);

        Vector3 forward = data.lookDirection;
        if (forward.sqrMagnitude < 0.000001f)
            forward = movement.transform.forward;
        forward.Normalize();

        Vector3 right = data.lookDirection_Right;
        if (right.sqrMagnitude < 0.000001f)
            right = Vector3.Cross(Vector3.up, forward);
        if (right.sqrMagnitude < 0.000001f)
            right = Vector3.Cross(Vector3.forward, forward);
        if (right.sqrMagnitude < 0.000001f)
            right = movement.transform.right;
        right.Normalize();

        Vector3 up = data.lookDirection_Up;
        // Up is replaced when it is missing or nearly parallel to forward (|dot| > 0.99), because
        // LookRotation needs the two to differ.
        if (up.sqrMagnitude < 0.000001f || Mathf.Abs(Vector3.Dot(up.normalized, forward)) > 0.99f)
            up = Mathf.Abs(Vector3.Dot(forward, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;
        up.Normalize();

        float swapSharpness = Mathf.Max(1f, cfg.ShoulderSwapSharpness.Value);
        float targetShoulder = ShoulderCamPlugin.ShoulderSide;
        // Frame-rate independent smoothing: with sharpness 10 and dt 0.016, each call closes about
        // 15% of the remaining gap.
        _shoulder = Mathf.Lerp(_shoulder, targetShoulder, 1f - Mathf.Exp(-swapSharpness * dt));

        float targetBlend = ShoulderCamPlugin.ThirdPerson ? 1f : 0f;
        float transition = Mathf.Max(0.01f, cfg.TransitionSeconds.Value);
        float blendRate = dt / transition;
        // Example: with a 0.5 s transition and dt 0.02 the step is 0.04, so going from 0 to 1
        // takes 25 calls.
        _blend = Mathf.MoveTowards(_blend, targetBlend, blendRate);

        if (_blend <= 0.0001f)
        {
            // Keep the smoothing primed while the view is fully first-person.
            _smoothPos = movement.transform.position;
            _smoothRot = movement.transform.rotation;
            // Fully first-person: the body is hidden and StableCamera's hider resumes.
            SetBodyVisible(local, false, cfg);
            SetStableCameraBodyHider(movement, false);
            return;
        }

        Vector3 orbitPoint = local.refs.head.transform.position + Vector3.up * cfg.HeightOffset.Value;
        float desiredDistance = ShoulderCamPlugin.TargetDistance(cfg);
        // Behind the pivot along the look direction, and sideways by ShoulderOffset scaled by
        // _shoulder, so a half-finished swap gives a proportionally smaller offset.
        Vector3 desiredPos = orbitPoint
            - forward * desiredDistance
            + right * (cfg.ShoulderOffset.Value * _shoulder);
        // A blocked position is pulled toward the pivot along the same line.
        desiredPos = ResolveCameraCollision(local, orbitPoint, desiredPos, cfg);

        // Direction the character is looking.
        Quaternion desiredRot = Quaternion.LookRotation(forward, up);

        float posRate = Mathf.Max(1f, cfg.PositionSharpness.Value);
        _smoothPos = Vector3.Lerp(_smoothPos, desiredPos, 1f - Mathf.Exp(-posRate * dt));

        float rotRate = Mathf.Max(1f, cfg.RotationSharpness.Value);
        _smoothRot = Quaternion.Slerp(_smoothRot, desiredRot, 1f - Mathf.Exp(-rotRate * dt));

        // Transition never writes FOV itself. We only apply our explicit bonus
        // on top of the camera FOV already left by the base game/mods.
        float eased = Mathf.SmoothStep(0f, 1f, _blend);

        // The game's own pose is mixed with the smoothed pose by the eased blend, so at 0.5 the
        // camera sits halfway between them.
        Vector3 before = movement.transform.position;
        Quaternion beforeRot = movement.transform.rotation;
        movement.transform.position = Vector3.Lerp(before, _smoothPos, eased);
        movement.transform.rotation = Quaternion.Slerp(beforeRot, _smoothRot, eased);

        float bonus = cfg.ThirdPersonFovBonus.Value;
        if (bonus > 0.0001f)
            movement.cam.cam.fieldOfView += bonus * eased;

        ThirdPersonActive = _blend > 0.02f;
        // Show the body only once the view is mostly third-person.
        bool bodyVisible = ShoulderCamPlugin.ThirdPerson && _blend > 0.4f;
        SetBodyVisible(local, bodyVisible, cfg);
        SetStableCameraBodyHider(movement, bodyVisible);
    }

    /// <summary>
    /// Needs the angles and distance that BeginOrbit set; without them it uses whatever values
    /// remain. The ids are recorded so the shoulder path will not reset on its next call.
    /// </summary>
    private static void ApplyOrbit(Character local, MainCameraMovement movement, ModConfig cfg)
    {
        _localId = local.GetInstanceID();
        _movementId = movement.GetInstanceID();
        _hasState = true;

        Vector2 look = ReadOrbitLook();
        float dx = look.x * _orbitSensitivity * (_orbitInvertX ? -1f : 1f);
        float dy = look.y * _orbitSensitivity * (_orbitInvertY ? -1f : 1f);
        // Look delta times sensitivity is read as degrees: a delta of 5 at sensitivity 2 turns
        // 10°, about 0.175 rad.
        _orbitYaw = Mathf.Repeat(_orbitYaw + dx * Mathf.Deg2Rad, Mathf.PI * 2f);
        _orbitPitch = Mathf.Clamp(_orbitPitch - dy * Mathf.Deg2Rad, -MaxOrbitPitch, MaxOrbitPitch);

        Vector3 pivot = local.refs.head.transform.position + Vector3.up * cfg.HeightOffset.Value;
        // Spherical to Cartesian, the inverse of the Atan2 and Asin in BeginOrbit: yaw π and pitch
        // 0 give (0, 0, -1).
        Vector3 offset = new Vector3(
            Mathf.Sin(_orbitYaw) * Mathf.Cos(_orbitPitch),
            Mathf.Sin(_orbitPitch),
            Mathf.Cos(_orbitYaw) * Mathf.Cos(_orbitPitch));
        Vector3 desired = pivot + offset * _orbitDistance;
        desired = ResolveCameraCollision(local, pivot, desired, cfg);

        Vector3 direction = pivot - desired;
        // If the collision result landed on the pivot, the camera looks along -offset instead.
        if (direction.sqrMagnitude < 0.000001f) direction = -offset;
        Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);

        // Ease in from the camera pose that was active when orbit began.
        float transition = Mathf.Max(0.01f, cfg.TransitionSeconds.Value);
        // Uses the raw frame delta, without the floor that Apply applies.
        _orbitEntry = Mathf.MoveTowards(_orbitEntry, 1f, Time.deltaTime / transition);
        float eased = Mathf.SmoothStep(0f, 1f, _orbitEntry);
        if (eased < 1f)
        {
            desired = Vector3.Lerp(_orbitStartPos, desired, eased);
            rotation = Quaternion.Slerp(_orbitStartRot, rotation, eased);
        }
        movement.transform.position = desired;
        movement.transform.rotation = rotation;
        // Keeps the shoulder smoothing primed, so leaving orbit continues from this pose.
        _smoothPos = desired;
        _smoothRot = rotation;
        _blend = 1f;

        // Orbit is always third-person, so the configured third-person FOV
        // bonus applies. While transitioning in from first-person, ease the
        // bonus in rather than snapping.
        float bonus = cfg.ThirdPersonFovBonus.Value;
        if (bonus > 0.0001f)
        {
            float f = _orbitFromFirstPerson ? eased : 1f;
            movement.cam.cam.fieldOfView += bonus * f;
        }

        bool show = cfg.ShowBody.Value && (!_orbitFromFirstPerson || _orbitEntry > 0.4f);
        SetBodyVisible(local, show, cfg);
        SetStableCameraBodyHider(movement, show);
    }

    /// <summary>The game's look input for the orbit camera: the mouse delta plus the right stick.</summary>
    private static Vector2 ReadOrbitLook()
    {
        InputAction look = CharacterInput.action_look;
        if (look != null)
        {
            // Any exception from the input action falls back to the legacy mouse axes.
            try { return look.ReadValue<Vector2>(); } catch { }
        }
        return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
    }

    /// <summary>Reads the game's own look-sensitivity and invert-look settings, for orbit.</summary>
    private static void ReadOrbitSettings()
    {
        // Defaults are restored first, so a missing setting never keeps an earlier orbit's value.
        _orbitSensitivity = 2f;
        _orbitInvertX = false;
        _orbitInvertY = false;
        try
        {
            GameHandler gh = GameHandler.Instance;
            SettingsHandler settings = gh != null ? gh.SettingsHandler : null;
            if (settings == null) return;

            MouseSensitivitySetting m = settings.GetSetting<MouseSensitivitySetting>();
            // The 0.01 floor keeps orbit from freezing on a zero or negative setting.
            if (m != null) _orbitSensitivity = Mathf.Max(0.01f, m.Value);

            InvertXSetting ix = settings.GetSetting<InvertXSetting>();
            if (ix != null) _orbitInvertX = ix.Value == OffOnMode.ON;

            InvertYSetting iy = settings.GetSetting<InvertYSetting>();
            if (iy != null) _orbitInvertY = iy.Value == OffOnMode.ON;
        }
        catch { /* keep the defaults */ }
    }

    private static void ResetForNewCharacter(Character local, MainCameraMovement movement)
    {
        int localId = local.GetInstanceID();
        int movementId = movement.GetInstanceID();
        // No-op while the same character and camera remain; otherwise the blend jumps to its
        // target without a transition.
        if (_hasState && localId == _localId && movementId == _movementId) return;

        _localId = localId;
        _movementId = movementId;
        _hasState = true;
        _blend = ShoulderCamPlugin.ThirdPerson ? 1f : 0f;
        _smoothPos = movement.transform.position;
        _smoothRot = movement.transform.rotation;
        _shoulder = ShoulderCamPlugin.ShoulderSide;
        // The hider is restored before _hider is cleared, because restoring re-enables it through
        // _hider.
        RestoreBodyHider();
        _hider = null;
        _hiderId = int.MinValue;
        // Clearing the cache makes SetBodyVisible rebuild the hider, reflection handles and face
        // renderers.
        _faceRenderers = null;
    }

    private static void ResetState()
    {
        _hasState = false;
        _localId = int.MinValue;
        _movementId = int.MinValue;
        _blend = 0f;
        ThirdPersonActive = false;
        RestoreStableCameraBodyHider();
        RestoreBodyHider();

        Character local = Character.localCharacter;
        // Hidden again only for a living, conscious character; death and pass-out views are left
        // to the game.
        if (local != null && local.data != null && !local.data.dead && !local.data.fullyPassedOut)
            SetBodyVisible(local, false, ShoulderCamPlugin.Cfg);
    }

    /// <summary>
    /// StableCamera also builds a body replica around its first-person camera.
    /// Without disabling it, third-person/orbit can show two overlapping bodies.
    /// We do not depend on StableCamera at compile time; if it is absent, this
    /// is a no-op.
    /// </summary>
    private static void SetStableCameraBodyHider(MainCameraMovement movement, bool bodyVisible)
    {
        if (bodyVisible)
        {
            if (_stableCameraBodyHider == null)
            {
                int movementId = movement.GetInstanceID();
                // The search runs once per camera instance; if nothing matches, it is not retried
                // until the camera changes.
                if (!_stableCameraSearchDone || _stableCameraSearchMovementId != movementId)
                {
                    _stableCameraSearchDone = true;
                    _stableCameraSearchMovementId = movementId;
                    foreach (MonoBehaviour component in movement.GetComponents<MonoBehaviour>())
                    {
                        if (component != null && component.GetType().FullName ==
                            "Linkoid.Peak.StableCamera.MainCameraBodyHider")
                        {
                            _stableCameraBodyHider = component;
                            ShoulderCamPlugin.Log.LogInfo("StableCamera detected: its body hider will be paused while the third-person body is visible.");
                            break;
                        }
                    }
                }
            }

            if (_stableCameraBodyHider != null && _stableCameraBodyHider.enabled)
            {
                _stableCameraBodyHider.enabled = false;
            }
        }
        else
        {
            RestoreStableCameraBodyHider();
        }
    }

    private static void RestoreStableCameraBodyHider()
    {
        if (_stableCameraBodyHider != null && !_stableCameraBodyHider.enabled)
        {
            _stableCameraBodyHider.enabled = true;
        }
    }

    private static Vector3 ResolveCameraCollision(Character local, Vector3 pivot, Vector3 desired, ModConfig cfg)
    {
        Vector3 delta = desired - pivot;
        float maxDistance = delta.magnitude;
        // A position on the pivot has no direction to cast along, so it is returned unchanged.
        if (maxDistance < 0.0001f) return desired;

        Vector3 direction = delta / maxDistance;

        int mask = GetCollisionMask();

        // The nearest usable hit wins.
        float nearest = maxDistance;
        float radius = cfg.CollisionRadius.Value;
        // Radius at or below 0.001 uses a thin ray instead of a sphere.
        if (radius > 0.001f)
        {
            int count = Physics.SphereCastNonAlloc(pivot, radius, direction, Hits, maxDistance, mask,
                QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                if (!IsUsableHit(hit, local)) continue;
                if (hit.distance < nearest)
                    nearest = hit.distance;
            }
        }
        else
        {
            int count = Physics.RaycastNonAlloc(pivot, direction, Hits, maxDistance, mask,
                QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                if (!IsUsableHit(hit, local)) continue;
                if (hit.distance < nearest)
                    nearest = hit.distance;
            }
        }

        // No usable hit closer than the target leaves the position unchanged.
        if (nearest >= maxDistance) return desired;

        // Example: with target 3 and a hit at 1.2, the camera goes to 1.15; a hit at 0.03 is
        // clamped up to 0.05.
        float safeDistance = Mathf.Clamp(nearest - Padding, Padding, maxDistance);
        return pivot + direction * safeDistance;
    }

    private static bool IsUsableHit(RaycastHit hit, Character local)
    {
        if (hit.collider == null) return false;
        // The character's own colliders, found through the transform hierarchy, never block.
        if (local != null && hit.collider.transform.IsChildOf(local.transform)) return false;
        return true;
    }

    // ---- Target layers ----------------------------------------------------
    // "Terrain" and "Map". Missing names => treat everything as a blocker.
    private static int _collisionMask = int.MinValue;
    private static bool _loggedMaskFallback;

    private static int GetCollisionMask()
    {
        // Cached after the first call.
        if (_collisionMask != int.MinValue) return _collisionMask;
        _collisionMask = LayerMask.GetMask("Terrain", "Map");
        if (_collisionMask == 0)
        {
            // GetMask returns 0 when neither layer exists, so ~0 makes every layer a blocker.
            _collisionMask = ~0;
            if (!_loggedMaskFallback)
            {
                _loggedMaskFallback = true;
                ShoulderCamPlugin.Log.LogWarning("Could not find the Terrain/Map layers; camera collision will test all layers.");
            }
        }
        return _collisionMask;
    }

    /// <summary>
    /// Cleared after a failed call, so later calls skip Toggle.
    /// </summary>
    private static MethodInfo _toggleMethod;
    private static FieldInfo _isShowingField;
    private static HideTheBody _hider;
    private static int _hiderId = int.MinValue;
    private static Renderer[] _faceRenderers;
    private static MonoBehaviour _stableCameraBodyHider;
    private static bool _stableCameraSearchDone;
    private static int _stableCameraSearchMovementId = int.MinValue;
    /// <summary>
    /// True only when this class disabled the hider, so restoring never enables one that something
    /// else disabled.
    /// </summary>
    private static bool _weDisabledBodyHider;

    /// <summary>
    /// Shows or hides the local character's body through the game's HideTheBody.
    /// </summary>
    private static void SetBodyVisible(Character local, bool visible, ModConfig cfg)
    {
        if (local == null || local.refs == null || local.refs.hideTheBody == null) return;

        HideTheBody currentHider = local.refs.hideTheBody;
        // When the character's hider changes, the old one is restored and the reflection handles
        // and face renderers, inactive ones included, are rebuilt.
        if (currentHider != _hider || currentHider.GetInstanceID() != _hiderId)
        {
            RestoreBodyHider();
            _hider = currentHider;
            _hiderId = currentHider.GetInstanceID();
            _toggleMethod = AccessTools.Method(typeof(HideTheBody), "Toggle",
                new[] { typeof(bool) });
            _isShowingField = AccessTools.Field(typeof(HideTheBody), "isShowing");
            _faceRenderers = currentHider.face != null
                ? currentHider.face.GetComponentsInChildren<Renderer>(true)
                : null;
        }

        // ShowBody off forces the hidden branch whatever the caller asks.
        bool wantVisible = visible && cfg.ShowBody.Value;
        if (wantVisible)
        {
            if (_hider.enabled)
            {
                // The game's hider is disabled so it cannot hide the body again; the flag records
                // this for the later restore.
                _hider.enabled = false;
                _weDisabledBodyHider = true;
            }
            if (!IsBodyVisible(_hider)) SetShowing(_hider, true);
            // Renderers are switched on directly, in addition to Toggle.
            EnableBodyRenderers(_hider, true);
        }
        else
        {
            RestoreBodyHider();
            if (IsBodyVisible(_hider)) SetShowing(_hider, false);
        }
    }

    private static bool IsBodyVisible(HideTheBody hider)
    {
        // A missing field reads as hidden, so the show path still tries Toggle(true).
        if (_isShowingField == null) return false;
        return (bool)_isShowingField.GetValue(hider);
    }

    private static void SetShowing(HideTheBody hider, bool show)
    {
        if (_toggleMethod == null) return;
        try
        {
            _toggleMethod.Invoke(hider, new object[] { show });
        }
        catch (System.Exception ex)
        {
            ShoulderCamPlugin.Log.LogWarning("Could not change body visibility: " + ex.Message);
            // Dropping the handle stops repeated warnings on later calls.
            _toggleMethod = null;
        }
    }

    private static void RestoreBodyHider()
    {
        if (_weDisabledBodyHider && _hider != null)
        {
            _hider.enabled = true;
        }
        _weDisabledBodyHider = false;
    }

    /// <summary>
    /// Called only with true here; hiding relies on Toggle(false).
    /// </summary>
    private static void EnableBodyRenderers(HideTheBody hider, bool enabled)
    {
        Enable(hider.body, enabled);
        Enable(hider.headRend, enabled);
        Enable(hider.sash, enabled);
        Enable(hider.medal, enabled);
        if (hider.costumes != null)
        {
            for (int i = 0; i < hider.costumes.Length; i++)
                Enable(hider.costumes[i], enabled);
        }
        if (hider.refs != null && hider.refs.playerHats != null)
        {
            for (int i = 0; i < hider.refs.playerHats.Length; i++)
                Enable(hider.refs.playerHats[i], enabled);
        }
        if (_faceRenderers != null)
        {
            for (int i = 0; i < _faceRenderers.Length; i++)
                Enable(_faceRenderers[i], enabled);
        }
    }

    private static void Enable(Renderer renderer, bool enabled)
    {
        if (renderer != null) renderer.enabled = enabled;
    }
}
