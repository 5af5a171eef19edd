// Stand-in for the Unity engine (UnityEngine, its SceneManagement and UI): a plain scene graph that draws
// nothing, with only the members that the plugin, the example and the tests use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        private bool destroyed;
        public int GetInstanceID() { return id; }
        public static implicit operator bool(Object obj) { return obj != null && !obj.destroyed; }
        /// <summary>Destroys at once; a GameObject takes its children and components with it.</summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            GameObject go = obj as GameObject; Component component = obj as Component;
            if (go) go.transform.Detach(); else component.gameObject.components.Remove(component);
            obj.Release();
        }
        internal virtual void Release() { destroyed = true; }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelf = true;
        public string name;
        public Transform transform { get; }
        public GameObject(string name) { this.name = name; transform = Attach(new Transform()); roots.Add(this); }
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public void SetActive(bool value) { activeSelf = value; }
        /// <summary>
        /// Awake runs even on an inactive object, and OnEnable and Start never run, unlike Unity.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() { T component = Attach(new T()); component.Call("Awake"); return component; }
        private T Attach<T>(T component) where T : Component { component.gameObject = this; components.Add(component); return component; }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        /// <summary>Calls the method, private too, on each component, as a frame calls Update.</summary>
        public void SendMessage(string methodName) { foreach (Component component in components.ToArray()) component.Call(methodName); }
        /// <summary>
        /// A bare name is matched only against root objects, unlike Unity, which finds an active
        /// object of that name at any depth.
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split(new[] { '/' }, 2);
            GameObject root = roots.Find(go => go.name == path[0]); if (!root) return null;
            Transform found = path.Length > 1 ? root.transform.Find(path[1]) : root.transform;
            return found && found.gameObject.activeInHierarchy ? found.gameObject : null;
        }
        internal override void Release()
        {
            base.Release();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Release();
            foreach (Component component in components.ToArray()) component.Release();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        /// <summary>Itself and its active descendants, in child order.</summary>
        public T[] GetComponentsInChildren<T>() { List<T> found = new List<T>(); Collect(transform, found); return found.ToArray(); }
        private static void Collect<T>(Transform from, List<T> found)
        {
            if (!from.gameObject.activeInHierarchy) return;
            found.AddRange(from.gameObject.components.OfType<T>());
            foreach (Transform child in from.children) Collect(child, found);
        }
        internal void Call(string method) { GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null); }
    }

    public sealed class Transform : Component
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public Transform Find(string name)
        {
            Transform found = this;
            foreach (string part in name.Split('/')) if ((found = found.children.Find(child => child.gameObject.name == part)) == null) break;
            return found;
        }
        public void SetParent(Transform parent, bool worldPositionStays) { Detach(); this.parent = parent; if (parent == null) GameObject.roots.Add(gameObject); else parent.children.Add(this); }
        internal void Detach() { if (parent == null) GameObject.roots.Remove(gameObject); else parent.children.Remove(this); parent = null; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing this calls neither OnEnable nor OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
        internal override void Release() { if (enabled) Call("OnDisable"); Call("OnDestroy"); base.Release(); }
    }

    public class MonoBehaviour : Behaviour { }
    public class Renderer : Component { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        /// <summary>
        /// Equality is exact per channel, unlike Unity, whose Color equality allows a tiny
        /// difference.
        /// </summary>
        public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object other) { return other is Color && this == (Color)other; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }
    public struct Vector3 { public float x, y, z; public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; } }
    public static class Mathf { public static int Max(int a, int b) { return Math.Max(a, b); } }
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Reads the live clock on every call, unlike Unity, which holds the value fixed through a
        /// frame.
        /// </summary>
        public static float unscaledTime { get { return (float)clock.Elapsed.TotalSeconds; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }
    public enum LoadSceneMode { Single, Additive }
    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        /// <summary>
        /// Raises sceneLoaded at once and destroys nothing, unlike Unity, which loads on a later
        /// frame and in Single mode destroys the old scene's objects.
        /// </summary>
        public static void LoadScene(string sceneName) { sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { }
    public class Outline : MonoBehaviour { public Color effectColor; public Vector2 effectDistance; }
}
