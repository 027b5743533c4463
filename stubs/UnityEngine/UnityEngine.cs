// A stand-in for the Unity engine, not the engine: only the members that the chat client's scripts and the start
// call, doing what the scripts rely on. Frames run when the start calls Engine.Frame; there is no rendering, layout,
// physics or input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }
        /// <summary>
        /// In Unity a destroyed object compares equal to null; this stub has no such operator, so a
        /// destroyed object stays non-null and only this flag marks it.
        /// </summary>
        internal bool destroyed;

        // Copies the whole tree with its components; references into the original tree point to the copy.
        public static GameObject Instantiate(GameObject original, Transform parent) {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            // The copy keeps the original's name, where Unity's Instantiate adds "(Clone)" to it.
            GameObject copy = original.Copy(map);
            foreach (object c in map.Values)
                if (c is Component component)
                    component.Remap(map);
            copy.transform.parent = parent;
            return copy;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) {
            // Unity also destroys a single component and calls OnDestroy; here passing a component
            // throws InvalidCastException, and no OnDestroy is ever called.
            Engine.destroying.Add((GameObject)obj); // the scripts destroy objects only
        }

        public static void DontDestroyOnLoad(Object target) {
            Engine.kept.Add(target as GameObject ?? ((Component)target).gameObject);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component CloneTo(GameObject owner) {
            var clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            return clone;
        }

        internal void Remap(Dictionary<object, object> map) {
            for (Type type = GetType(); type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    object value = field.GetValue(this);
                    if (value is Events.UnityEvent e)
                        field.SetValue(this, e.Copy(map));
                    else if (value != null && map.TryGetValue(value, out object copy))
                        field.SetValue(this, copy);
                }
        }
    }

    public class MonoBehaviour : Component {
        public bool enabled { get; set; } = true;

        public void Invoke(string methodName, float time) {
            Engine.invokes.Add((this, methodName, Engine.Now + time));
        }

        public bool IsInvoking(string methodName) => Engine.invokes.Any(i => i.behaviour == this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);

        // Calls a method of this behaviour by name, public or not, as the engine does; an exception is logged.
        internal void Call(string methodName) {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e) {
                Debug.Log(e.InnerException);
            }
        }
    }

    public class GameObject : Object {
        private readonly List<Component> components = new List<Component>();
        private readonly RectTransform rectTransform;

        public GameObject(string name) {
            this.name = name;
            // Every object gets a RectTransform here, where Unity's new GameObject gets a plain
            // Transform.
            rectTransform = AddComponent<RectTransform>();
            Engine.roots.Add(this);
        }

        public Transform transform => rectTransform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public IEnumerable<Component> Components => components;

        /// <summary>
        /// Unlike Unity, no OnEnable or OnDisable is called.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SendMessage(string methodName) {
            // Unity's SendMessage logs an error when no behaviour has the method; here nothing
            // happens.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
                behaviour.Call(methodName);
        }

        internal GameObject Copy(Dictionary<object, object> map) {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.rectTransform.sizeDelta = rectTransform.sizeDelta;
            copy.rectTransform.localPosition = rectTransform.localPosition;
            map[this] = copy;
            map[rectTransform] = copy.rectTransform;
            foreach (Component component in components.Skip(1)) {
                Component clone = component.CloneTo(copy);
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in rectTransform.children)
                child.gameObject.Copy(map).transform.parent = copy.transform;
            return copy;
        }

        internal void Kill() {
            destroyed = true;
            foreach (Component component in components)
                component.destroyed = true;
            foreach (Transform child in rectTransform.children)
                child.gameObject.Kill();
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;

        public Transform parent {
            get => parentTransform;
            set {
                if (parentTransform == null)
                    Engine.roots.Remove(gameObject);
                else
                    parentTransform.children.Remove(this);
                parentTransform = value;
                if (value == null)
                    Engine.roots.Add(gameObject);
                else
                    value.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index) {
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
    }

    // No layout: rect's size is sizeDelta.
    public class RectTransform : Transform {
        public Vector2 sizeDelta;
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
    }

    public struct Rect {
        public float width, height;
    }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3 {
        public float x, y, z;
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color white => new Color(1, 1, 1);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32 {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class Mathf {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public static class Debug {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute {
    }

    public class CanvasGroup : Component {
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Animator : Component {
        private readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>();

        public void SetBool(string name, bool value) => values[name] = value;
        public void SetTrigger(string name) => values[name] = "trigger";
        public bool GetBool(string name) => values.TryGetValue(name, out object v) && v is true;
        public override string ToString() => string.Join(" ", values.Select(v => v.Key + "=" + v.Value));
    }

    // Kept in the file that the start names in path, as Unity keeps them from one run to the next; in memory while path is null.
    public static class PlayerPrefs {
        public static string path;
        private static Store store;

        private class Store {
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
        }

        private static Store Data => store ??= path != null && File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();

        private static void Save() {
            if (path != null)
                File.WriteAllText(path, JsonSerializer.Serialize(Data));
        }

        public static string GetString(string key, string defaultValue) => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;

        public static void SetString(string key, string value) {
            Data.strings[key] = value;
            // Unity writes prefs to disk on PlayerPrefs.Save or on quit; here every set rewrites
            // the file.
            Save();
        }

        public static void SetInt(string key, int value) {
            Data.ints[key] = value;
            Save();
        }

        public static void DeleteAll() {
            store = new Store();
            Save();
        }
    }

    // The engine's player loop, run by the start: Frame runs one frame.
    public static class Engine {
        public static readonly List<Action> scenes = new List<Action>(); // the build settings: scene index -> builder
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly HashSet<GameObject> destroying = new HashSet<GameObject>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        internal static readonly List<(MonoBehaviour behaviour, string method, double time)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static int? sceneToLoad;
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static double Now => clock.Elapsed.TotalSeconds;

        public static GameObject[] Roots => roots.ToArray();

        // Takes an object out of the scene: a prefab, to be instantiated only.
        public static GameObject AsPrefab(GameObject go) {
            roots.Remove(go);
            return go;
        }

        public static void Frame() {
            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject root in roots.ToArray())
                Collect(root, behaviours);
            // Start is called even on a behaviour whose enabled is false, which Unity skips; Awake
            // and OnEnable are never called.
            foreach (MonoBehaviour b in behaviours)
                if (b.gameObject.activeInHierarchy && started.Add(b))
                    b.Call("Start");
            foreach (MonoBehaviour b in behaviours)
                if (b.gameObject.activeInHierarchy && started.Contains(b) && b.enabled && !b.destroyed)
                    b.Call("Update");
            foreach (var invoke in invokes.Where(i => i.time <= Now).ToArray()) {
                invokes.Remove(invoke);
                if (!invoke.behaviour.destroyed)
                    invoke.behaviour.Call(invoke.method);
            }
            foreach (GameObject go in destroying)
                Kill(go);
            destroying.Clear();
            if (sceneToLoad is int index) {
                sceneToLoad = null;
                foreach (GameObject root in roots.ToArray())
                    if (!kept.Contains(root))
                        Kill(root);
                scenes[index]();
            }
        }

        public static void Reset() {
            scenes.Clear();
            roots.Clear();
            destroying.Clear();
            kept.Clear();
            started.Clear();
            invokes.Clear();
            sceneToLoad = null;
        }

        private static void Collect(GameObject go, List<MonoBehaviour> behaviours) {
            if (!go.activeSelf)
                return;
            behaviours.AddRange(go.Components.OfType<MonoBehaviour>());
            foreach (Transform child in go.transform.children.ToArray())
                Collect(child.gameObject, behaviours);
        }

        private static void Kill(GameObject go) {
            if (go.destroyed)
                return;
            if (go.transform.parent == null)
                roots.Remove(go);
            else
                go.transform.parent.children.Remove(go.transform);
            go.Kill();
        }
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        // Takes effect at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke() {
            foreach (UnityAction call in calls.ToArray()) {
                try {
                    call();
                }
                catch (Exception e) {
                    Debug.Log(e);
                }
            }
        }

        // A listener that calls a component of the copied tree calls its copy.
        internal UnityEvent Copy(Dictionary<object, object> map) {
            var copy = new UnityEvent();
            foreach (UnityAction call in calls)
                copy.calls.Add(call.Target != null && map.TryGetValue(call.Target, out object target)
                    ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, call.Method)
                    : call);
            return copy;
        }
    }
}
