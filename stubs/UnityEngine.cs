// Stand-in for the Unity engine (UnityEngine): objects, game objects, components, transforms,
// MonoBehaviour messages called by reflection as the engine calls them, the maths types, time,
// screen, cursor, legacy input, and the primitives, renderers, materials, lights and box colliders
// that the mod builds. Nothing is rendered. Engine.Frame runs one frame with injected input; the
// IMGUI part is in UnityEngine.IMGUI.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's object model and frame loop in plain C#. GameObject.All holds every
    /// live object. Engine.Frame advances Time, feeds Input, sends Start and Update, steps
    /// coroutines and runs OnGUI. Destroy only queues objects until Flush removes them.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public enum CursorLockMode { None, Locked, Confined }

    public class Object
    {
        private string _name;
        internal bool Destroyed;

        public virtual string name { get => _name ?? ""; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj) { if (obj != null) Engine.DestroyLater(obj); }

        /// <summary>
        /// Empty here: Unity keeps the object through scene loads, whereas Engine.Reset in this
        /// stub destroys every root object alike.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Only components are searched here, so asking for GameObject or Material gives an empty
        /// array, whereas Unity also returns those objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var g in GameObject.All.ToArray())
                if (g.activeInHierarchy)
                    foreach (var c in g.Components) if (c is T t && !c.Destroyed) found.Add(t);
            return found.ToArray();
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.Destroyed, bNull = ReferenceEquals(b, null) || b.Destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Components.Add(new Transform { Owner = this });
            All.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _active) return;
            bool wasOn = activeInHierarchy;
            _active = value;
            if (wasOn != activeInHierarchy) Engine.Activation(this, activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Owner = this;
            Components.Add(c);
            if (activeInHierarchy) Engine.Woken(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in Components) if (!c.Destroyed && c is T t) return t;
            return null;
        }

        public T[] GetComponents<T>() where T : class
        {
            return Components.Where(c => !c.Destroyed).OfType<T>().ToArray();
        }

        /// <summary>
        /// Components on inactive children are included here, whereas Unity's overload without
        /// includeInactive skips inactive game objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : class
        {
            var list = new List<T>(GetComponents<T>());
            foreach (Transform child in transform) list.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return list.ToArray();
        }


        /// <summary>
        /// Plane and Quad get no collider here and no primitive gets a MeshFilter, whereas Unity
        /// adds a MeshFilter to each and a MeshCollider to Plane and Quad.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) g.AddComponent<CapsuleCollider>();
            return g;
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;
        public override string name { get => Owner.name; set => Owner.name = value; }
        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;
        public T GetComponent<T>() where T : class { return Owner.GetComponent<T>(); }
    }

    public sealed class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) { return _children[index]; }
        public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }
        /// <summary>
        /// Matches only a direct child's name here; Unity also accepts a slash-separated path to
        /// deeper children.
        /// </summary>
        public Transform Find(string n) { return _children.FirstOrDefault(c => c.name == n); }

        /// <summary>
        /// With worldPositionStays only position and rotation are kept here; Unity also adjusts
        /// localScale so the world scale stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool wasOn = gameObject.activeInHierarchy;
            if (_parent != null) _parent._children.Remove(this);
            _parent = p;
            if (p != null) p._children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (wasOn != gameObject.activeInHierarchy) Engine.Activation(gameObject, !wasOn);
        }

        internal void Detach() { if (_parent != null) _parent._children.Remove(this); _parent = null; }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }


        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = _parent == null ? p : _parent.InverseTransformPoint(p);
            Vector3 r = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(r.x / localScale.x, r.y / localScale.y, r.z / localScale.z);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (value == _enabled) return;
                _enabled = value;
                if (gameObject.activeInHierarchy && this is MonoBehaviour m) Engine.Send(m, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started;

        /// <summary>
        /// Starts even when the game object is inactive here, whereas Unity logs an error and does
        /// not start the coroutine.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { Routine = routine, Owner = this };
            Engine.Routines.Add(c);
            Engine.Step(c);
            return c;
        }
    }

    public sealed class Coroutine { internal IEnumerator Routine; internal MonoBehaviour Owner; internal float WaitUntil; }

    public sealed class WaitForSeconds { internal readonly float Seconds; public WaitForSeconds(float seconds) { Seconds = seconds; } }

    /// <summary>The engine's frame: MonoBehaviour messages, coroutines, IMGUI, deferred destroys.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        private static readonly List<Object> Doomed = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> Messages = new Dictionary<string, MethodInfo>();

        /// <summary>Runs one frame. Input holds screen-pixel mouse events (top-left origin), key
        /// presses and typed characters, given to legacy input, the Input System and IMGUI.</summary>
        public static void Frame(IList<Event> input = null)
        {
            input = input ?? new List<Event>();
            Flush();
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = FrameTime;
            Time.time += FrameTime; Time.unscaledTime += FrameTime;
            Input.Take(input);
            foreach (var m in Behaviours())
                if (!m.Started && m.isActiveAndEnabled) { m.Started = true; Send(m, "Start"); }
            foreach (var m in Behaviours()) if (m.isActiveAndEnabled && m.Started) Send(m, "Update");
            // Disabling the behaviour drops its coroutines here, whereas Unity stops them only
            // when the game object goes inactive or the behaviour is destroyed.
            foreach (var c in Routines.ToArray())
                if (c.Owner == null || !c.Owner.isActiveAndEnabled) Routines.Remove(c);
                else if (Time.time >= c.WaitUntil) Step(c);
            GUIUtility.RunOnGUI(Behaviours().Where(m => m.isActiveAndEnabled && Method(m.GetType(), "OnGUI") != null).ToList(), input);
            Flush();
        }

        /// <summary>Destroys every object at once, as when the engine closes the scene, for a new start.</summary>
        public static void Reset()
        {
            foreach (var g in GameObject.All.ToArray()) if (g.transform.parent == null) DestroyLater(g);
            Flush();
            Routines.Clear();
            GUIUtility.hotControl = GUIUtility.keyboardControl = 0;
        }

        /// <summary>Calls OnApplicationQuit on every behaviour, as the engine does when it closes.</summary>
        public static void Quit() { foreach (var m in Behaviours()) Send(m, "OnApplicationQuit"); }

        private static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in GameObject.All.ToArray())
                foreach (var c in g.Components.ToArray()) if (c is MonoBehaviour m && !m.Destroyed) list.Add(m);
            return list;
        }

        internal static void Step(Coroutine c)
        {
            bool more;
            try { more = c.Routine.MoveNext(); }
            catch (Exception e) { Console.WriteLine("[Error  : Unity] " + e); more = false; }
            if (!more) { Routines.Remove(c); return; }
            // Only WaitForSeconds delays here; yielding a Coroutine, an IEnumerator or any other
            // instruction resumes on the next frame, whereas Unity waits for it to finish.
            c.WaitUntil = c.Routine.Current is WaitForSeconds w ? Time.time + w.Seconds : 0f;
        }

        internal static MethodInfo Method(Type type, string message)
        {
            string key = type.FullName + "." + message;
            if (Messages.TryGetValue(key, out var found)) return found;
            MethodInfo m = null;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Messages[key] = m;
        }

        internal static void Send(MonoBehaviour m, string message)
        {
            var method = Method(m.GetType(), message);
            if (method == null) return;
            try { method.Invoke(m, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Error  : Unity] " + message + ": " + e.InnerException); }
        }

        internal static void Woken(Component c)
        {
            if (!(c is MonoBehaviour m) || m.Awoken) return;
            m.Awoken = true;
            Send(m, "Awake");
            if (m.enabled && !m.Destroyed) Send(m, "OnEnable");
        }

        /// <summary>A game object became active or inactive in the hierarchy, with its children.</summary>
        internal static void Activation(GameObject g, bool on)
        {
            foreach (var c in g.Components.ToArray())
            {
                if (!(c is MonoBehaviour m) || m.Destroyed) continue;
                if (on && !m.Awoken) Woken(m);
                else if (m.enabled) Send(m, on ? "OnEnable" : "OnDisable");
            }
            foreach (Transform child in g.transform) if (child.gameObject.activeSelf) Activation(child.gameObject, on);
        }

        internal static void DestroyLater(Object o) { if (!Doomed.Contains(o)) Doomed.Add(o); }

        /// <summary>Destroys what Destroy marked this frame (the engine does it at the end of the frame).</summary>
        public static void Flush()
        {
            while (Doomed.Count > 0)
            {
                var o = Doomed[0];
                Doomed.RemoveAt(0);
                if (o.Destroyed) continue;
                if (o is GameObject g) Kill(g);
                else if (o is Component c) Kill(c);
                else o.Destroyed = true;
            }
        }

        private static void Kill(GameObject g)
        {
            foreach (Transform child in g.transform) Kill(child.gameObject);
            foreach (var c in g.Components.ToArray()) Kill(c);
            g.transform.Detach();
            GameObject.All.Remove(g);
            g.Destroyed = true;
        }

        private static void Kill(Component c)
        {
            if (c is MonoBehaviour m && m.Awoken)
            {
                if (m.isActiveAndEnabled) Send(m, "OnDisable");
                Send(m, "OnDestroy");
            }
            c.Destroyed = true;
            if (!(c is Transform)) c.gameObject.Components.Remove(c);
            Routines.RemoveAll(r => r.Owner == c);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Ignored by Engine.Frame, which always advances time and deltaTime by FrameTime; in Unity
        /// timeScale scales time, deltaTime and WaitForSeconds.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values here, whatever the window, unlike Unity, which reports the real size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Cursor
    {
        /// <summary>
        /// Starts Locked and hidden here, whereas Unity starts with CursorLockMode.None and a
        /// visible cursor.
        /// </summary>
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }
    }

    /// <summary>Legacy input, fed by Engine.Frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static Vector2 Mouse = new Vector2(-1f, -1f);
        internal static bool Held;

        internal static void Take(IList<Event> events)
        {
            Down.Clear();
            foreach (var e in events)
            {
                if (e.type == EventType.KeyDown && e.keyCode != KeyCode.None) Down.Add(e.keyCode);
                if (e.isMouse) Mouse = e.mousePosition;
                if (e.type == EventType.MouseDown && e.button == 0) Held = true;
                if (e.type == EventType.MouseUp && e.button == 0) Held = false;
            }
        }

        public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }

        /// <summary>Bottom-left origin, as the engine gives it.</summary>
        public static Vector3 mousePosition => new Vector3(Mouse.x, Screen.height - Mouse.y, 0f);

        /// <summary>
        /// Only the left button is tracked here; any other button always reads false, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && Held; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45,
        Period = 46, Slash = 47, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod,
        KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Print = 316, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
        /// <summary>
        /// Exact comparison here; Unity's Vector2 equality allows a small tolerance, as Vector3's
        /// does below.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", x, y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float h = angle * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
            axis = axis / axis.magnitude;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
        }

        /// <summary>Z, then X, then Y, as the engine applies Euler angles.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }
        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public static Color operator *(Color c, float d) { return new Color(c.r * d, c.g * d, c.b * d, c.a * d); }
        public static Color operator *(Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
        /// <summary>
        /// Exact comparison here, whereas Unity compares colours approximately.
        /// </summary>
        public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", r, g, b, a); }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 position => new Vector2(x, y);
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public bool Contains(Vector2 p) { return p.x >= x && p.x < xMax && p.y >= y && p.y < yMax; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:0}, {1:0}, {2:0}x{3:0})", x, y, width, height); }
    }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    /// <summary>Only what IMGUI's matrix needs: scale and translation (no rotation).</summary>
    public struct Matrix4x4
    {
        public float sx, sy, sz, tx, ty, tz;
        public static Matrix4x4 identity => Scale(Vector3.one);
        public static Matrix4x4 Scale(Vector3 s) { return new Matrix4x4 { sx = s.x, sy = s.y, sz = s.z }; }
        public static Matrix4x4 Translate(Vector3 t) { var m = identity; m.tx = t.x; m.ty = t.y; m.tz = t.z; return m; }
        public Matrix4x4 inverse => new Matrix4x4 { sx = 1f / sx, sy = 1f / sy, sz = 1f / sz, tx = -tx / sx, ty = -ty / sy, tz = -tz / sz };
        public Vector3 MultiplyPoint(Vector3 p) { return new Vector3(p.x * sx + tx, p.y * sy + ty, p.z * sz + tz); }
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            return new Matrix4x4 { sx = a.sx * b.sx, sy = a.sy * b.sy, sz = a.sz * b.sz, tx = a.sx * b.tx + a.tx, ty = a.sy * b.ty + a.ty, tz = a.sz * b.tz + a.tz };
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Abs(float v) { return Math.Abs(v); }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float Exp(float p) { return (float)Math.Exp(p); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static float Repeat(float t, float length) { return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length); }
        public static bool Approximately(float a, float b) { return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 1.1e-44f * 8f); }
    }

    public static class Random
    {
        private static System.Random _rng = new System.Random();
        public static float value => (float)_rng.NextDouble();
        /// <summary>
        /// Never returns max here, since NextDouble stays below 1, whereas Unity's float Range can
        /// return max.
        /// </summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }
        /// <summary>max is excluded.</summary>
        public static int Range(int min, int max) { return max <= min ? min : _rng.Next(min, max); }
    }

    public struct Bounds
    {
        public Vector3 min, max;
        public Bounds(Vector3 center, Vector3 size) { min = center - size * 0.5f; max = center + size * 0.5f; }
        public Vector3 center => (min + max) * 0.5f;
        public Vector3 size => max - min;
        public Vector3 extents => size * 0.5f;
        public bool Intersects(Bounds o)
        {
            // Boxes that only touch do not count here; Unity's Intersects counts touching faces as
            // overlap.
            return min.x < o.max.x && max.x > o.min.x && min.y < o.max.y && max.y > o.min.y && min.z < o.max.z && max.z > o.min.z;
        }
        public void Encapsulate(Bounds o) { min = Vector3.Min(min, o.min); max = Vector3.Max(max, o.max); }

        /// <summary>The world box around a unit-centred local box of the given transform.</summary>
        internal static Bounds Around(Transform t, Vector3 center, Vector3 size) { return Around(t.TransformPoint, center, size); }

        internal static Bounds Around(Func<Vector3, Vector3> toWorld, Vector3 center, Vector3 size)
        {
            var b = new Bounds { min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue, float.MinValue) };
            for (int i = 0; i < 8; i++)
            {
                var corner = center + Vector3.Scale(new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f), size);
                var w = toWorld(corner);
                b.min = Vector3.Min(b.min, w); b.max = Vector3.Max(b.max, w);
            }
            return b;
        }

        public override string ToString() { return "Center: " + center + ", Size: " + size; }
    }

    public sealed class Shader
    {
        public string name;
        /// <summary>
        /// Always returns a shader here, even for a name that does not exist, whereas Unity returns
        /// null.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        public Material(Shader shader) { name = shader?.name ?? "Default"; color = Color.white; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string property, Color value) { _colors[property] = value; }
        public Color GetColor(string property) { return _colors.TryGetValue(property, out var c) ? c : Color.black; }
        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
    }

    public class Renderer : Component
    {
        private Material _material;
        public bool enabled = true;
        public Material material { get => _material ?? (_material = new Material(Shader.Find("Standard"))); set => _material = value; }
        public override string ToString()
        {
            var m = material;
            string glow = m.IsKeywordEnabled("_EMISSION") ? " glow " + m.GetColor("_EmissionColor") : "";
            return "Renderer " + m.color + glow;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "Light {0:0.###} range {1:0.##}", intensity, range); }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Sphere and capsule colliders use the unit box of their transform here, not their own
        /// shape and radius as in Unity.
        /// </summary>
        public virtual Bounds bounds => Bounds.Around(transform, Vector3.zero, Vector3.one);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Bounds.Around(transform, center, size);
        public override string ToString() { return "BoxCollider " + bounds; }
    }

    public sealed class SphereCollider : Collider { }

    public sealed class CapsuleCollider : Collider { }

    public static class Physics
    {
        /// <summary>Colliders whose world box overlaps the given box (boxes, compared axis-aligned
        /// in the world: a stand-in for the engine's exact test).</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            var box = Bounds.Around(p => center + orientation * p, Vector3.zero, halfExtents * 2f);
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && box.Intersects(c.bounds)).ToArray();
        }
    }
}
