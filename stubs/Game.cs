// Stand-in for the game the plug-in runs in (its types in the global namespace, and
// Zorro.Settings), which can't be had here. Each type holds the members the plug-in uses, and each
// method does the least that makes the plug-in's effect seen; GameHandler.StartRun builds the scene.
// Methods that the plug-in patches are kept from inlining, so that a patched method is reached.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;
using Zorro.Settings;

namespace Zorro.Settings
{
    public class SettingsHandler
    {
        private readonly System.Collections.Generic.List<object> _settings = new();

        public void AddSetting(object setting) => _settings.Add(setting);
        public T GetSetting<T>() where T : class => _settings.OfType<T>().FirstOrDefault();
    }

    public enum OffOnMode
    {
        OFF,
        ON,
    }
}

public class MouseSensitivitySetting
{
    public float Value = 1f;
}

public class InvertXSetting
{
    public OffOnMode Value;
}

public class InvertYSetting
{
    public OffOnMode Value;
}

public class GameHandler : MonoBehaviour
{
    public static GameHandler Instance;
    public SettingsHandler SettingsHandler = new();

    private void Awake()
    {
        Instance = this;
        SettingsHandler.AddSetting(new MouseSensitivitySetting());
        SettingsHandler.AddSetting(new InvertXSetting());
        SettingsHandler.AddSetting(new InvertYSetting());
    }

    /// <summary>
    /// What the game does when a run starts: a new scene with the ground (Terrain), a wall (Map)
    /// 3.05 m ahead, an item 2.65 m ahead, the main camera, and the local character at the origin
    /// looking along +z, its head 1.6 m up, holding a climbing spike and a constructable.
    /// </summary>
    public static void StartRun()
    {
        Engine.NewScene();
        GUIManager.InPauseMenu = false;
        LoadingScreenHandler.loading = false;
        MainCameraMovement.IsSpectating = false;
        new GameObject("GameHandler").AddComponent<GameHandler>();
        Place(null, "Ground", "Terrain", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f));
        Place(null, "Wall", "Map", new Vector3(0f, 2f, 3.55f), new Vector3(10f, 4f, 1f));
        Place(null, "Item", "Item", new Vector3(0f, 1.6f, 2.8f), new Vector3(0.3f, 0.3f, 0.3f)).AddComponent<Item>();

        GameObject player = new GameObject("Player");
        Character character = player.AddComponent<Character>();
        character.input = player.AddComponent<CharacterInput>();
        player.AddComponent<CharacterClimbing>();
        CharacterItems items = player.AddComponent<CharacterItems>();
        player.AddComponent<Interaction>();
        HideTheBody hider = player.AddComponent<HideTheBody>();
        character.refs.ragdoll = player.AddComponent<CharacterRagdoll>();
        character.refs.hideTheBody = hider;
        // The body is on the Map layer, so the camera's collision casts meet it.
        GameObject body = Place(player.transform, "Body", "Map", new Vector3(0f, 0.95f, 0f), new Vector3(0.6f, 1.9f, 0.6f));
        GameObject head = Place(player.transform, "Head", "Default", new Vector3(0f, 1.6f, 0f), Vector3.zero);
        character.refs.head = head.transform;
        hider.refs = character.refs;
        hider.body = body.AddComponent<Renderer>();
        hider.sash = body.AddComponent<Renderer>();
        hider.medal = body.AddComponent<Renderer>();
        hider.costumes = new[] { body.AddComponent<Renderer>() };
        hider.headRend = head.AddComponent<Renderer>();
        character.refs.playerHats = new[] { head.AddComponent<Renderer>() };
        hider.face = Place(head.transform, "Face", "Default", new Vector3(0f, 1.6f, 0.1f), Vector3.zero).transform;
        hider.face.gameObject.AddComponent<Renderer>();
        items.Hold(Place(player.transform, "ClimbingSpike", "Default", Vector3.zero, Vector3.zero).AddComponent<ClimbingSpikeComponent>());
        Place(player.transform, "Constructable", "Default", Vector3.zero, Vector3.zero).AddComponent<Constructable>().holderCharacter = character;

        GameObject camera = new GameObject("MainCamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<MainCamera>();
        camera.AddComponent<MainCameraMovement>();
    }

    // A game object at a world position, with a box collider of the given size unless it is zero.
    private static GameObject Place(Transform parent, string name, string layer, Vector3 position, Vector3 size)
    {
        GameObject gameObject = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
        gameObject.transform.position = position;
        gameObject.transform.parent = parent;
        if (size.sqrMagnitude > 0f) gameObject.AddComponent<Collider>().size = size;
        return gameObject;
    }
}

public static class LoadingScreenHandler
{
    public static bool loading;
}

public static class GUIManager
{
    public static bool InPauseMenu;
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;
    private static readonly RaycastHit[] Hits = new RaycastHit[16];
    public Camera cam;
    public MonoBehaviour camOverride;

    private void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }

    /// <summary>A ray from the camera along its forward, against Terrain and Map.</summary>
    internal static bool RayHits(float distance)
    {
        Transform transform = instance.transform;
        return Physics.RaycastNonAlloc(transform.position, transform.forward, Hits, distance,
            LayerMask.GetMask("Terrain", "Map"), QueryTriggerInteraction.Ignore) > 0;
    }
}

public class MainCameraMovement : MonoBehaviour
{
    public const float BaseFieldOfView = 70f;
    public static bool IsSpectating;
    public MainCamera cam;
    public bool isGodCam;

    private void Awake()
    {
        cam = GetComponent<MainCamera>();
    }

    // The first-person pose: at the local head, looking along the look direction.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        Character local = Character.localCharacter;
        if (local == null) return;
        transform.position = local.refs.head.transform.position;
        transform.rotation = Quaternion.LookRotation(local.data.lookDirection, Vector3.up);
        cam.cam.fieldOfView = BaseFieldOfView;
    }
}

public class CharacterData
{
    public bool dead;
    public bool fullyPassedOut;
    public bool usingWheel;
    public Vector3 lookDirection;
    public Vector3 lookDirection_Right;
    public Vector3 lookDirection_Up;
}

public class CharacterRefs
{
    public Transform head;
    public CharacterRagdoll ragdoll;
    public HideTheBody hideTheBody;
    public Renderer[] playerHats;
}

public class CharacterRagdoll : MonoBehaviour
{
}

public class Character : MonoBehaviour
{
    public const float WalkSpeed = 2f;
    public static Character localCharacter;
    public CharacterData data = new();
    public CharacterRefs refs = new();
    public CharacterInput input;
    // Look angles in degrees; the pitch is kept within 85 degrees of level.
    private float _yaw;
    private float _pitch;

    private void Awake()
    {
        localCharacter = this;
        Look(0f, 0f);
    }

    // Turns by the look input and walks by the movement input, the head going with it.
    private void Update()
    {
        input.Sample();
        if (input.pauseWasPressed) GUIManager.InPauseMenu = !GUIManager.InPauseMenu;
        Look(input.lookInput.x, input.lookInput.y);
        Vector3 flatForward = new Vector3(Mathf.Sin(_yaw * Mathf.Deg2Rad), 0f, Mathf.Cos(_yaw * Mathf.Deg2Rad));
        Vector3 step = flatForward * input.movementInput.y + data.lookDirection_Right * input.movementInput.x;
        transform.position += step * (WalkSpeed * Time.deltaTime);
    }

    private void Look(float yawDelta, float pitchDelta)
    {
        _yaw += yawDelta;
        _pitch = Mathf.Clamp(_pitch + pitchDelta, -85f, 85f);
        float yaw = _yaw * Mathf.Deg2Rad;
        float pitch = _pitch * Mathf.Deg2Rad;
        data.lookDirection = new Vector3(Mathf.Sin(yaw) * Mathf.Cos(pitch), Mathf.Sin(pitch), Mathf.Cos(yaw) * Mathf.Cos(pitch));
        data.lookDirection_Right = new Vector3(Mathf.Cos(yaw), 0f, -Mathf.Sin(yaw));
        data.lookDirection_Up = Vector3.Cross(data.lookDirection, data.lookDirection_Right);
    }
}

public class CharacterInput : MonoBehaviour
{
    public static InputAction action_look = new("Look");
    public Vector2 lookInput;
    public Vector2 movementInput;
    public float scrollInput;
    public bool crouchIsPressed, crouchWasPressed, crouchToggleWasPressed;
    public bool sprintIsPressed, sprintToggleIsPressed, sprintWasPressed, sprintToggleWasPressed;
    public bool pauseWasPressed;
    public bool jumpWasPressed, jumpIsPressed;
    public bool interactWasPressed, interactIsPressed, interactWasReleased;
    public bool dropWasPressed, dropIsPressed, dropWasReleased;
    public bool usePrimaryWasPressed, usePrimaryIsPressed, usePrimaryWasReleased;
    public bool useSecondaryWasPressed, useSecondaryIsPressed, useSecondaryWasReleased;
    public bool pingWasPressed;
    public bool selectSlotForwardWasPressed, selectSlotBackwardWasPressed, unselectSlotWasPressed, selectBackpackWasPressed;
    public bool scrollBackwardWasPressed, scrollForwardWasPressed, scrollBackwardIsPressed, scrollForwardIsPressed;
    public bool emoteIsPressed;
    public bool spectateLeftWasPressed, spectateRightWasPressed;
    public bool pushToTalkPressed;

    // Look, movement (W, A, S, D), jump (Space), interact (E) and pause (Escape) from this frame.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Sample()
    {
        lookInput = action_look.ReadValue<Vector2>();
        movementInput = new Vector2(Axis(KeyCode.D, KeyCode.A), Axis(KeyCode.W, KeyCode.S));
        jumpWasPressed = Input.GetKeyDown(KeyCode.Space);
        jumpIsPressed = Input.GetKey(KeyCode.Space);
        interactWasPressed = Input.GetKeyDown(KeyCode.E);
        interactIsPressed = Input.GetKey(KeyCode.E);
        interactWasReleased = Input.GetKeyUp(KeyCode.E);
        pauseWasPressed = Input.GetKeyDown(KeyCode.Escape);
    }

    private static float Axis(KeyCode positive, KeyCode negative)
    {
        return (Input.GetKey(positive) ? 1f : 0f) - (Input.GetKey(negative) ? 1f : 0f);
    }
}

/// <summary>Keeps the local body hidden each frame while it is enabled.</summary>
public class HideTheBody : MonoBehaviour
{
    public Renderer body;
    public Renderer headRend;
    public Renderer sash;
    public Renderer medal;
    public Renderer[] costumes;
    public CharacterRefs refs;
    public Transform face;
    private bool isShowing = true;

    private void Update()
    {
        Toggle(false);
    }

    private void Toggle(bool show)
    {
        isShowing = show;
        foreach (Renderer renderer in new[] { body, headRend, sash, medal }.Concat(costumes).Concat(refs.playerHats)
            .Concat(face.GetComponentsInChildren<Renderer>(true)))
        {
            renderer.enabled = show;
        }
    }
}

public class CharacterClimbing : MonoBehaviour
{
    public const float WallClimbReach = 3f;
    public bool isClimbing;

    private void Update()
    {
        if (GetComponent<Character>().input.jumpWasPressed) TryToStartWallClimb(WallClimbReach);
    }

    // On a jump, a wall within raycastDistance of the camera starts a climb.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryToStartWallClimb(float raycastDistance)
    {
        isClimbing = MainCamera.RayHits(raycastDistance);
    }
}

public class ClimbingSpikeComponent : MonoBehaviour
{
    public float climbingSpikeStartDistance = 2.5f;
    public float climbingSpikeStartDistanceGrounded = 3f;
    public float climbingSpikePreviewDisableDistance = 3.5f;
    public float climbingSpikePreviewDisableDistanceGrounded = 4f;
}

public class CharacterItems : MonoBehaviour
{
    public bool canPlaceSpike;
    private ClimbingSpikeComponent currentClimbingSpikeComponent;

    public void Hold(ClimbingSpikeComponent spike) => currentClimbingSpikeComponent = spike;

    private void Update()
    {
        if (currentClimbingSpikeComponent != null) UpdateClimbingSpikeUse();
    }

    // The character never leaves the ground here, so the grounded start distance applies.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateClimbingSpikeUse()
    {
        canPlaceSpike = MainCamera.RayHits(currentClimbingSpikeComponent.climbingSpikeStartDistanceGrounded);
    }
}

public class Constructable : MonoBehaviour
{
    public Character holderCharacter;
    public float maxConstructDistance = 3f;
    public bool valid;

    // The placement is valid where the camera ray meets a surface within maxConstructDistance.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        valid = holderCharacter != null && MainCamera.RayHits(maxConstructDistance);
    }
}

public class Item : MonoBehaviour
{
}

public class Interaction : MonoBehaviour
{
    private static readonly RaycastHit[] Hits = new RaycastHit[16];
    public float distance = 2f;
    public float area = 0.5f;
    public Item currentHovered;

    private void Update()
    {
        DoInteractableRaycasts();
    }

    // A sphere cast of radius area from the camera over distance; the nearest item is hovered.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoInteractableRaycasts()
    {
        Transform camera = MainCamera.instance.transform;
        int count = Physics.SphereCastNonAlloc(camera.position, area, camera.forward, Hits, distance, ~0, QueryTriggerInteraction.Ignore);
        currentHovered = Hits.Take(count).Where(hit => hit.collider.GetComponent<Item>() != null)
            .OrderBy(hit => hit.distance).Select(hit => hit.collider.GetComponent<Item>()).FirstOrDefault();
    }
}
