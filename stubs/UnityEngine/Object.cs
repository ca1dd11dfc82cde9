// Stand-in for the Unity engine (UnityEngine.dll), written for MagicOverhaul from how the plugin
// calls it: objects, the scene of GameObjects and components, and the frame loop. It is not
// Unity's code and renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";
        internal bool destroyed;

        static bool Dead(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && Dead(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// A null original throws NullReferenceException in this stub; Unity throws
        /// ArgumentException.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)original.Copy(null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)original.Copy(parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)original.Copy(parent, t => { t.position = position; t.rotation = rotation; });
        }

        /// <summary>A plain object is copied field by field; GameObjects and components copy their tree.</summary>
        internal virtual Object Copy(Transform parent, Action<Transform> place)
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        /// <summary>
        /// Removal is immediate in this stub and OnDestroy is never sent. Unity destroys at the end
        /// of the frame and calls OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj) obj.Remove();
        }

        internal virtual void Remove() => destroyed = true;

        /// <summary>
        /// Does nothing in this stub; Unity moves the object to a scene that is kept across scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Every live component of the type in the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.objects.ToList().Where(o => o)
            .SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>False for assets (bundle prefabs): they are not in the scene and get no messages.</summary>
        internal bool live;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            this.live = live;
            Attach(new Transform());
            if (live) Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            active = value;
            if (!live || !activeInHierarchy) return;
            // An object that wakes up runs the Awake its components did not get while inactive.
            foreach (var t in transform.Tree())
                foreach (var c in t.gameObject.components.ToList())
                    if (!c.awoken && t.gameObject.activeInHierarchy) Engine.Send(c, "Awake");
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                if (transform != null)
                {
                    t.CopyPlace(transform);
                    components.Remove(transform);
                }
                transform = t;
                components.Insert(0, t);
            }
            else
            {
                components.Add(c);
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => transform.Tree().Where(t => t.gameObject.activeInHierarchy).Select(t => t.gameObject.GetComponent<T>()).FirstOrDefault(c => c != null);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (live && activeInHierarchy) Engine.Send(c, "Awake");
            return c;
        }

        internal override Object Copy(Transform parent, Action<Transform> place)
        {
            var copy = CopyTree(parent, true);
            place?.Invoke(copy.transform);
            foreach (var t in copy.transform.Tree())
                foreach (var c in t.gameObject.components.ToList())
                    if (t.gameObject.activeInHierarchy) Engine.Send(c, "Awake");
            return copy;
        }

        GameObject CopyTree(Transform parent, bool root)
        {
            var copy = new GameObject(root ? name + "(Clone)" : name, true) { layer = layer, active = active };
            copy.components.Clear();
            copy.transform = null;
            foreach (var c in components)
            {
                var cc = (Component)c.CopyFields();
                if (cc is Transform ct)
                {
                    ct.children = new List<Transform>();
                    ct.parentTransform = null;
                }
                copy.Attach(cc);
            }
            copy.transform.SetParent(parent, false);
            foreach (var child in transform.children.ToList())
                child.gameObject.CopyTree(copy.transform, false);
            return copy;
        }

        internal override void Remove()
        {
            foreach (var t in transform.Tree().ToList())
            {
                t.gameObject.destroyed = true;
                foreach (var c in t.gameObject.components) c.destroyed = true;
                Engine.objects.Remove(t.gameObject);
            }
            transform.SetParent(null, true);
        }

        internal void RemoveComponent(Component c)
        {
            c.destroyed = true;
            components.Remove(c);
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        internal Object CopyFields()
        {
            var copy = (Component)MemberwiseClone();
            copy.destroyed = false;
            copy.awoken = false;
            if (copy is MonoBehaviour mb) mb.started = false;
            return copy;
        }

        internal override Object Copy(Transform parent, Action<Transform> place)
        {
            var index = gameObject.components.IndexOf(this);
            var copy = (GameObject)gameObject.Copy(parent, place);
            return copy.components[index];
        }

        internal override void Remove() => gameObject.RemoveComponent(this);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine's first step now; later steps run from the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // In this stub a routine on an inactive owner is dropped silently; Unity logs an error
            // and does not start it.
            var co = new Coroutine { owner = this, routine = routine };
            Engine.Step(co);
            return co;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal float resumeAt;
        internal bool endOfFrame;
    }

    public static class Debug
    {
        /// <summary>Everything logged, in order, for the host to print.</summary>
        public static readonly List<string> Logged = new List<string>();
        public static void Log(object message)
        {
            Logged.Add(message?.ToString());
            Console.WriteLine(message);
        }
        public static void LogException(System.Exception exception) => Log(exception.GetType().Name + ": " + exception.Message);
    }

    /// <summary>
    /// The host's side of the engine: the live scene and the frame loop. Frame() runs Start,
    /// FixedUpdate and Update on every live, active component, whatever the methods' access, then
    /// steps the coroutines. An exception thrown in a message is logged and the loop goes on.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        public static int FrameCount { get; private set; }

        /// <summary>Drops the whole scene and every running coroutine.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) Object.Destroy(go);
            objects.Clear();
            routines.Clear();
        }

        public static void Frame(float deltaTime = 0.02f)
        {
            FrameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            var behaviours = objects.ToList().Where(o => o && o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in behaviours) Send(b, "FixedUpdate");
            foreach (var b in behaviours) Send(b, "Update");
            foreach (var co in routines.ToList())
                if (!co.endOfFrame && co.frame < FrameCount && co.resumeAt <= Time.realtimeSinceStartup) Step(co);
            foreach (var co in routines.ToList())
                if (co.endOfFrame) Step(co);
            Input.EndFrame();
        }

        internal static void Step(Coroutine co)
        {
            routines.Remove(co);
            if (!co.owner || !co.owner.gameObject.activeInHierarchy) return;
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return;
            }
            if (!more) return;
            var wait = co.routine.Current;
            co.frame = FrameCount;
            co.endOfFrame = wait is WaitForEndOfFrame;
            co.resumeAt = wait is WaitForSecondsRealtime w ? Time.realtimeSinceStartup + w.seconds : 0f;
            routines.Add(co);
        }

        /// <summary>Calls a message method (Awake, Start, Update, ...) if the component's type has one.</summary>
        internal static void Send(Component c, string message)
        {
            if (c.destroyed || c is Behaviour { enabled: false } && message != "Awake") return;
            if (message == "Awake") c.awoken = true;
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = c.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try
            {
                method?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
