// Stand-in for the Unity engine (UnityEngine, UnityEngine.InputSystem), which can't be had here.
// It holds only what the plug-in and the game stand-in call, with the engine's formulas for the
// math, plus Engine.Step and Engine.NewScene for the host that drives the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool destroyed;
        public string name;

        public int GetInstanceID() => _id;

        // A destroyed object compares equal to null, as the engine's does.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => _id;

        // Destroys at once (the engine waits for the end of the frame) and sends OnDestroy.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject) gameObject.DestroyAll();
            else if (obj is Component component && component != null) component.gameObject.Remove(component);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is GameObject gameObject) gameObject.keepOnLoad = true;
            else if (target is Component component) component.gameObject.keepOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        private readonly List<Component> _components = new();
        internal bool keepOnLoad;
        public int layer;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            // The component's name is copied when the component is added, so renaming the game
            // object later does not change it. In Unity, a component's name is always its game
            // object's name.
            component.name = name;
            _components.Add(component);
            if (component is MonoBehaviour behaviour) Engine.behaviours.Add(behaviour);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        /// <summary>
        /// includeInactive is ignored here, because nothing in this stub is ever inactive.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        internal void Remove(Component component)
        {
            // Only OnDestroy is sent. Unity also sends OnDisable to an enabled behaviour that is
            // destroyed.
            Engine.Send(component, "OnDestroy");
            component.destroyed = true;
            _components.Remove(component);
            if (component is MonoBehaviour behaviour) Engine.behaviours.Remove(behaviour);
        }

        internal void DestroyAll()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyAll();
            foreach (Component component in _components.ToArray()) Remove(component);
            transform.parent = null;
            destroyed = true;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Changing enabled here only sets the flag. Unity also sends OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    /// <summary>A transform keeps its place relative to its parent, so children move with it.</summary>
    public sealed class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        // Setting the parent keeps the world position and rotation.
        public Transform parent
        {
            get => _parent;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t is not null; t = t._parent)
            {
                if (t == parent) return true;
            }
            return false;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Camera : Component
    {
        public float fieldOfView { get; set; } = 60f;
    }

    /// <summary>An axis-aligned box of the given size round its transform's position.</summary>
    public class Collider : Component
    {
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide,
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer numbers follow this list's order, so Water is 3 and UI is 4, not 4 and 5 as in
        /// Unity's built-in layers.
        /// </summary>
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "Water", "UI", "Terrain", "Map", "Character", "Item" };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // queryTriggerInteraction is ignored by both casts here, since this stub has no
            // trigger colliders.
            return Cast(origin, 0f, direction, results, maxDistance, layerMask);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(origin, radius, direction, results, maxDistance, layerMask);
        }

        // The sphere is swept as a ray against each box grown by the radius. As in the engine, a box
        // that the sphere overlaps at the start is hit at distance 0, and one that a ray starts
        // inside is not hit.
        private static int Cast(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask)
        {
            direction = direction.normalized;
            int count = 0;
            foreach (GameObject gameObject in GameObject.all)
            {
                if ((layerMask & (1 << gameObject.layer)) == 0) continue;
                foreach (Collider collider in gameObject.GetComponents<Collider>())
                {
                    if (count == results.Length) return count;
                    // The box ignores its transform's rotation, unlike Unity's BoxCollider, which
                    // turns with its transform. Growing the box by the radius gives it square
                    // corners, so a sphere can hit near a corner where Unity's rounded sweep would
                    // miss.
                    Vector3 half = collider.size * 0.5f + Vector3.one * radius;
                    Vector3 min = collider.transform.position - half;
                    Vector3 max = collider.transform.position + half;
                    float enter = float.NegativeInfinity;
                    float exit = float.PositiveInfinity;
                    for (int axis = 0; axis < 3; axis++)
                    {
                        if (Mathf.Abs(direction[axis]) < 1e-8f)
                        {
                            if (origin[axis] < min[axis] || origin[axis] > max[axis]) exit = float.NegativeInfinity;
                            continue;
                        }
                        float t1 = (min[axis] - origin[axis]) / direction[axis];
                        float t2 = (max[axis] - origin[axis]) / direction[axis];
                        enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                        exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                    }
                    if (exit < enter || exit < 0f || (enter < 0f && radius <= 0f)) continue;
                    float distance = Mathf.Max(enter, 0f);
                    if (distance > maxDistance) continue;
                    results[count++] = new RaycastHit { collider = collider, distance = distance, point = origin + direction * distance };
                }
            }
            return count;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public static class Input
    {
        private static HashSet<KeyCode> _held = new();
        private static HashSet<KeyCode> _previous = new();
        internal static Vector2 mouseDelta;

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _held.Contains(key) && !_previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !_held.Contains(key) && _previous.Contains(key);

        public static float GetAxis(string axisName)
        {
            // Every other axis name gives 0 in this stub. Unity throws an ArgumentException for an
            // axis that is not set up.
            return axisName == "Mouse X" ? mouseDelta.x : axisName == "Mouse Y" ? mouseDelta.y : 0f;
        }

        internal static void NextFrame(IEnumerable<KeyCode> held, Vector2 mouse)
        {
            _previous = _held;
            _held = new HashSet<KeyCode>(held);
            mouseDelta = mouse;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>Not part of the engine's API: the frame loop and scene loading, for the host.</summary>
    public static class Engine
    {
        public const float FrameSeconds = 1f / 60f;
        internal static readonly List<MonoBehaviour> behaviours = new();

        /// <summary>
        /// One frame: time moves on, the held keys and the mouse delta are taken, then Update and
        /// LateUpdate go to every enabled behaviour in creation order.
        /// </summary>
        public static void Step(IEnumerable<KeyCode> held, Vector2 mouse)
        {
            Time.deltaTime = FrameSeconds;
            Time.unscaledTime += FrameSeconds;
            Input.NextFrame(held, mouse);
            // Start, OnEnable and FixedUpdate are never sent here. Unity calls Start once before a
            // behaviour's first Update.
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in behaviours.ToArray())
                {
                    if (behaviour != null && behaviour.enabled) Send(behaviour, message);
                }
            }
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad, as loading a scene does.</summary>
        public static void NewScene()
        {
            foreach (GameObject gameObject in GameObject.all.ToArray())
            {
                if (!gameObject.keepOnLoad && gameObject.transform.parent is null) gameObject.DestroyAll();
            }
        }

        internal static void Send(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        /// <summary>
        /// Any index other than 0 or 1 gives z here. Unity throws an IndexOutOfRangeException for
        /// indices outside 0 to 2.
        /// </summary>
        public float this[int index] => index == 0 ? x : index == 1 ? y : z;
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        public Vector3 normalized
        {
            get
            {
                float length = magnitude;
                return length > 1e-5f ? this / length : zero;
            }
        }

        public void Normalize() => this = normalized;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return a + (b - a) * t;
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude < 1e-10f) return identity;
            Vector3 r = Vector3.Cross(upwards, f).normalized;
            if (r.sqrMagnitude < 1e-10f) r = Vector3.Cross(Mathf.Abs(f.y) < 0.99f ? Vector3.up : Vector3.forward, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            // The rotation whose matrix has the columns right, up and forward.
            float trace = r.x + u.y + f.z;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float s2 = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / s2, (f.y + u.z) / s2, 0.25f * s2, (r.y - u.x) / s2);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                dot = -dot;
            }
            float wa = 1f - t;
            float wb = t;
            if (dot < 0.9995f)
            {
                float angle = (float)Math.Acos(dot);
                float sin = (float)Math.Sin(angle);
                wa = (float)Math.Sin(wa * angle) / sin;
                wb = (float)Math.Sin(wb * angle) / sin;
            }
            Quaternion q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Exp(float power) => (float)Math.Exp(power);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }

        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>The look action: its value is the frame's mouse delta.</summary>
    public class InputAction
    {
        public readonly string name;

        public InputAction(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The action's name and bindings are not looked at: every action reads the frame's mouse
        /// delta, and a TValue other than Vector2 throws an InvalidCastException. The Input System
        /// reads the action's bound controls.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => (TValue)(object)Input.mouseDelta;
    }
}
