// Stands in for the Unity engine: objects, game objects, components, behaviours, coroutines and
// the messages the scripts receive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // A destroyed object compares equal to null and converts to false, as in Unity.
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Destruction happens at once here: OnDisable and OnDestroy run inside this call, and the
        /// object compares equal to null straight after. Unity delays destruction to the end of the
        /// current frame's update loop.
        /// </summary>
        public static void Destroy(Object obj) => Scene.Destroy(obj);
        public static void Destroy(Object obj, float t) => Scene.later.Add((obj, Scene.time + t));

        // Kept across LoadLevel; like Unity this only matters for root objects.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.keep = true;
        }

        // Scene order is creation order; only components of active objects are found.
        public static Object FindObjectOfType(Type type) => Scene.FindAll(type).FirstOrDefault();
        /// <summary>
        /// Only components are searched, because Scene.FindAll reads comps. Asking for GameObject
        /// therefore finds nothing here, while Unity returns an active game object.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => Scene.FindAll(typeof(T)).Cast<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep, activeSeen = true;
        bool active = true;
        public int layer;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Scene.objects.Add(this);
            transform = new Transform();
            Attach(transform);
        }

        void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Scene.comps.Add(c);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            active = value;
            Scene.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeSeen) Scene.Wake(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>().FirstOrDefault();
        // Self first, then the children depth-first in order; inactive objects only when asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> found, bool includeInactive) where T : Component
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, found, includeInactive);
        }

        // The Unity 4 shorthands.
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Camera camera => GetComponent<Camera>();
        public Renderer renderer => GetComponent<Renderer>();
        public Collider collider => GetComponent<Collider>();
        public Light light => GetComponent<Light>();
        public ParticleEmitter particleEmitter => GetComponent<ParticleEmitter>();
        public AudioSource audio => GetComponent<AudioSource>();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, live, started; // Awake done; OnEnable done and not undone; Start done
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() where T : Component => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponentInChildren<T>() where T : Component => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => go.GetComponentsInChildren<T>(includeInactive);

        public Rigidbody rigidbody => go.rigidbody;
        public Camera camera => go.camera;
        public Renderer renderer => go.renderer;
        public Collider collider => go.collider;
        public Light light => go.light;
        public ParticleEmitter particleEmitter => go.particleEmitter;
        public AudioSource audio => go.audio;
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (go != null && go.activeSeen)
                {
                    if (value) Scene.Wake(this);
                    else Scene.Sleep(this, false);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine up to its first yield at once.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The routine starts even on an inactive object and runs up to its first yield. It is
            // only dropped at the next frame's RunCoroutines. Unity refuses to start it and logs
            // an error.
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Scene.coroutines.Add(co);
            Scene.Step(co);
            return co;
        }
        public void StopAllCoroutines() => Scene.StopCoroutines(this);
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double wakeAt;
        internal int steppedFrame;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
        public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    // The scene and the frame loop behind the Host.
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> comps = new List<Component>(); // creation order
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, double due)> later = new List<(Object, double)>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingLevel;
        internal static double time, fixedLeft;
        internal static float deltaTime;
        internal static bool inFrame, inFixed;
        internal static int frame;
        const double Eps = 1e-5;

        internal static IEnumerable<Component> FindAll(Type type) =>
            comps.Where(c => type.IsInstanceOfType(c) && !c.destroyed && c.go.activeInHierarchy);

        // Awake (once) then OnEnable, for a component of an active object.
        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour)) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Messages.Send(c, "Awake");
            }
            if (!c.destroyed && !c.live && c.go.activeSeen && ((Behaviour)c).enabled)
            {
                c.live = true;
                Messages.Send(c, "OnEnable");
            }
        }

        internal static void Sleep(Component c, bool stopCoroutines)
        {
            if (c.live)
            {
                c.live = false;
                Messages.Send(c, "OnDisable");
            }
            if (stopCoroutines && c is MonoBehaviour mb) StopCoroutines(mb);
        }

        // After activeSelf or the parent changed: run the messages of every object whose
        // activeInHierarchy changed.
        internal static void Refresh(GameObject go)
        {
            bool now = !go.destroyed && go.activeInHierarchy;
            if (now == go.activeSeen) return;
            go.activeSeen = now;
            foreach (Component c in go.components.ToArray())
            {
                if (now) Wake(c);
                else Sleep(c, true);
            }
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                go.transform.SetParentRaw(null);
                Teardown(go);
            }
            else if (obj is Component c)
            {
                // Unity logs an error when a Transform is destroyed. This stub just returns.
                if (c is Transform) return;
                Sleep(c, true);
                if (c.awoken) Messages.Send(c, "OnDestroy");
                c.go.components.Remove(c);
                comps.Remove(c); // removed while alive: a destroyed object equals any other destroyed one
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Teardown(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) Teardown(child.gameObject);
            Component[] cs = go.components.ToArray();
            foreach (Component c in cs) Sleep(c, true);
            foreach (Component c in cs) if (c.awoken) Messages.Send(c, "OnDestroy");
            foreach (Component c in cs)
            {
                comps.Remove(c);
                c.destroyed = true;
            }
            objects.Remove(go);
            go.destroyed = true;
        }

        internal static void Step(Coroutine co)
        {
            co.steppedFrame = frame;
            while (co.stack.Count > 0)
            {
                IEnumerator e = co.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogError(ex.ToString());
                    break;
                }
                if (!more) { co.stack.Pop(); continue; }
                if (e.Current is IEnumerator inner) { co.stack.Push(inner); continue; }
                // Any other yielded value, a Coroutine included, resumes at the next frame's
                // coroutine pass after Update. Unity waits for a yielded Coroutine to finish, and
                // resumes fixed-update and end-of-frame waits at those points of the frame.
                co.wakeAt = e.Current is WaitForSeconds w ? time + w.seconds : 0;
                return;
            }
            co.stack.Clear();
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner).ToArray())
            {
                co.stack.Clear();
                coroutines.Remove(co);
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.stack.Count == 0 || co.steppedFrame == frame) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { StopCoroutines(co.owner); continue; }
                if (time >= co.wakeAt - Eps) Step(co);
            }
        }

        static void DestroyDue()
        {
            var due = later.Where(d => time >= d.due - Eps).ToArray();
            later.RemoveAll(d => time >= d.due - Eps);
            foreach (var d in due) Destroy(d.obj);
        }

        static void EnsureStart(Component c)
        {
            if (c.started) return;
            c.started = true;
            Messages.Send(c, "Start");
        }

        static void RunStarts()
        {
            foreach (Component c in comps.ToArray())
                if (c.live && !c.destroyed) EnsureStart(c);
        }

        // Calls the message on every live behaviour, in creation order; Start comes first.
        static void Pass(string message, Action before = null)
        {
            foreach (Component c in comps.ToArray())
            {
                if (!c.live || c.destroyed || !Messages.Has(c, message)) continue;
                EnsureStart(c);
                if (!c.live || c.destroyed) continue;
                before?.Invoke();
                Messages.Send(c, message);
            }
        }

        internal static void Frame(float frameTime)
        {
            inFrame = true;
            frame++;
            Input.BeginFrame();
            deltaTime = frameTime * Time.timeScale;
            time += deltaTime;
            DestroyDue();
            RunStarts();
            fixedLeft += deltaTime;
            // The catch-up has no cap here, so one long frame runs as many fixed steps as fit into
            // it. Unity stops at its maximum allowed timestep.
            while (Time.timeScale > 0 && fixedLeft >= Time.fixedDeltaTime - Eps)
            {
                fixedLeft -= Time.fixedDeltaTime;
                inFixed = true;
                Pass("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Host.PhysicsStep?.Invoke();
                inFixed = false;
            }
            RunStarts();
            Pass("Update");
            RunCoroutines();
            Pass("LateUpdate");
            Host.Drawn.Clear();
            // Here OnGUI runs once a frame, before the cameras' OnPreRender and OnPostRender.
            // Unity calls it once per GUI event, at least twice a frame, and after the scene is
            // rendered.
            Pass("OnGUI", GUI.BeginCall);
            GUI.EndPass();
            foreach (Camera cam in comps.OfType<Camera>().Where(k => k.enabled && !k.destroyed && k.go.activeInHierarchy).OrderBy(k => k.depth).ToArray())
            {
                foreach (Component c in cam.go.components.ToArray()) if (c.live && !c.destroyed) Messages.Send(c, "OnPreRender");
                foreach (Component c in cam.go.components.ToArray()) if (c.live && !c.destroyed) Messages.Send(c, "OnPostRender");
            }
            DestroyDue();
            Input.EndFrame();
            inFrame = false;
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                Load(level);
            }
        }

        // Destroys the objects not kept by DontDestroyOnLoad, then builds the registered scene.
        internal static void Load(string level)
        {
            if (!scenes.TryGetValue(level, out Action build))
            {
                Debug.LogError("Level '" + level + "' couldn't be loaded because it has not been registered");
                return;
            }
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keep) Destroy(go);
            Application.loadedLevelName = level;
            build();
        }

        internal static void Reset()
        {
            for (int i = 0; i < 10 && objects.Count > 0; i++)
                foreach (GameObject go in objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null) Destroy(go);
            objects.Clear();
            comps.Clear();
            coroutines.Clear();
            later.Clear();
            scenes.Clear();
            pendingLevel = null;
            time = fixedLeft = 0;
            deltaTime = 0;
            frame = 0;
            inFrame = inFixed = false;
        }
    }

    // Finds message methods by name, public or private, the most derived first, as Unity does.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), System.Reflection.MethodInfo> found = new Dictionary<(Type, string), System.Reflection.MethodInfo>();

        static System.Reflection.MethodInfo Find(Type type, string name)
        {
            if (found.TryGetValue((type, name), out var m)) return m;
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return found[(type, name)] = m;
        }

        internal static bool Has(Component c, string name) => c is MonoBehaviour && Find(c.GetType(), name) != null;

        // An exception is logged and the other scripts go on, as in Unity.
        internal static void Send(Component c, string name, object arg = null)
        {
            if (!(c is MonoBehaviour)) return;
            var m = Find(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
        }
    }
}
