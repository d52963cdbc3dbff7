// Stand-in for the Unity engine's player loop: the host's handle (EnginePlayer) and the engine's bookkeeping (not the engine; plain, runs the game's code on a console host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The only face toward the host.
    public static class EnginePlayer
    {
        /// <summary>
        /// Runs game behaviours on a console host. The host fills scenes and prefabs, loads a first
        /// scene, then calls RunFrame once per frame with its time step. Engine keeps the live
        /// objects, components, coroutines and queued destroys in static lists that every call
        /// shares. Each frame works on a snapshot of the components, so components added during the
        /// frame wait for the next one. Awake and OnEnable raised while a scene's set-up runs are
        /// queued and delivered once the outermost set-up returns, and Reset empties all of this
        /// state between runs.
        /// </summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        public static bool quitRequested { get; internal set; }

        // Objects made inside `build` are inert prefabs: no lifecycle, not found, not unloaded.
        public static GameObject BuildAsset(Func<GameObject> build) {
            Engine.assetMode++;
            try { return build(); } finally { Engine.assetMode--; }
        }

        // Loads a scene at once (the old live objects but DontDestroyOnLoad ones go first).
        public static void LoadFirstScene(string name) { Engine.LoadScene(name); }

        // One frame: Android answers, Start, Update, coroutines, animators and audio, LateUpdate,
        // destroys, scene load.
        public static void RunFrame(float step) {
            // Unlike Unity's player loop, a frame here calls no FixedUpdate or OnGUI and does no
            // physics or rendering.
            Engine.frame++;
            Time.Advance(step);
            Input.BeginFrame();
            Engine.DeliverAndroidAnswers();
            Component[] snapshot = Engine.components.ToArray();
            foreach (Component c in snapshot) {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.started || !Engine.Runnable(b)) continue;
                b.started = true;
                IEnumerator routine = Engine.Call(b, "Start") as IEnumerator;
                if (routine != null) b.StartCoroutine(routine);
            }
            Engine.CallEach(snapshot, "Update");
            Engine.RunCoroutines();
            foreach (Component c in snapshot) {
                Animator a = c as Animator;
                if (a != null && Engine.Runnable(a)) a.Advance(Time.deltaTime);
                AudioSource s = c as AudioSource;
                if (s != null && !s.destroyed) s.Advance(step);
            }
            Engine.CallEach(snapshot, "LateUpdate");
            Engine.ProcessDestroys();
            Engine.ProcessLoad();
            Input.EndFrame();
        }

        // GetKeyDown(key) is true during the next frame.
        public static void PressKey(KeyCode key) { Input.Press(key); }

        public static void SetTouch(int touchCount, Vector3 mousePosition) {
            Input.touchCount = touchCount;
            Input.mousePosition = mousePosition;
        }

        // A message without argument to every live active object (e.g. OnApplicationPause).
        public static void Broadcast(string message) {
            foreach (GameObject go in Engine.objects.ToArray())
                Engine.SendMessage(go, message, false, null, SendMessageOptions.DontRequireReceiver);
        }

        // Back to a blank player, for the next run: no objects, scenes, prefabs, input or messages.
        public static void Reset() {
            foreach (GameObject go in Engine.objects.ToArray())
                if ((object)go.transform.m_Parent == null) Engine.DestroyNow(go);
            Engine.ProcessDestroys();
            foreach (GameObject go in Engine.objects) go.destroyed = true;
            foreach (Component c in Engine.components) c.destroyed = true;
            Engine.objects.Clear();
            Engine.components.Clear();
            Engine.coroutines.Clear();
            Engine.pendingDestroy.Clear();
            Engine.pendingWake.Clear();
            Engine.androidAnswers.Clear();
            Engine.pendingLevel = null;
            Engine.pendingLevelOp = null;
            Engine.assetMode = 0;
            Engine.setUpDepth = 0;
            Engine.frame = 0;
            Engine.ClearLog();
            scenes.Clear();
            prefabs.Clear();
            quitRequested = false;
            Application.loadedLevelName = "";
            AndroidActivity.billing = AndroidActivity.Billing.Failed;
            Input.Clear();
            Time.Reset();
            Random.Reseed();
            PlayerPrefs.Forget();
            Shader.Forget();
        }
    }

    // The engine's bookkeeping: live objects, lifecycle calls, messages, coroutines, destroys, scene loads.
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();       // live, creation order
        internal static readonly List<Component> components = new List<Component>();      // of live objects
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<MonoBehaviour> pendingWake = new List<MonoBehaviour>();
        internal static readonly List<KeyValuePair<string, string>> androidAnswers = new List<KeyValuePair<string, string>>();
        internal static int assetMode, setUpDepth, frame;
        internal static string pendingLevel;
        internal static AsyncOperation pendingLevelOp;

        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        static readonly HashSet<string> s_Logged = new HashSet<string>();

        // ---- reflection and errors (logged once each on standard error, the run goes on, as in Unity)

        // Instance methods of that name of any visibility, the most derived first, below MonoBehaviour.
        internal static MethodInfo[] Methods(Type type, string name) {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo[]>();
            MethodInfo[] found;
            if (byName.TryGetValue(name, out found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition) list.Add(m);
            return byName[name] = list.ToArray();
        }

        internal static object Invoke(object target, MethodInfo m, object[] args) {
            try {
                return m.Invoke(target, args);
            } catch (TargetInvocationException e) {
                Log(e.InnerException ?? e);
            } catch (Exception e) {
                Log(e);
            }
            return null;
        }

        // A lifecycle method (no parameters) if the behaviour has one.
        internal static object Call(Component c, string name) {
            foreach (MethodInfo m in Methods(c.GetType(), name))
                if (m.GetParameters().Length == 0) return Invoke(c, m, null);
            return null;
        }

        internal static void CallEach(Component[] snapshot, string name) {
            foreach (Component c in snapshot) {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && b.started && Runnable(b)) Call(b, name);
            }
        }

        internal static bool Runnable(Behaviour b) {
            return !b.destroyed && b.enabled && (b.awoken || !(b is MonoBehaviour)) && b.gameObject.activeInHierarchy;
        }

        internal static void Log(string message) {
            // Each distinct message is written only the first time until ClearLog, whereas Unity
            // logs every occurrence.
            if (s_Logged.Add(message)) Console.Error.WriteLine("[engine] " + message);
        }

        internal static void Log(Exception e) { Log(e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace); }

        internal static void ClearLog() { s_Logged.Clear(); }

        // ---- lifecycle

        // Awake then OnEnable; during a scene set-up they wait until the set-up is over.
        internal static void Wake(MonoBehaviour b) {
            if (setUpDepth > 0) { pendingWake.Add(b); return; }
            if (b.awoken || b.destroyed || b.gameObject.isAsset || !b.gameObject.activeInHierarchy) return;
            b.awoken = true;
            Call(b, "Awake");
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void WakeTree(GameObject root) {
            foreach (GameObject go in Subtree(root))
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour && go.activeInHierarchy) Wake((MonoBehaviour)c);
        }

        internal static List<GameObject> Subtree(GameObject root) {
            List<GameObject> list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; ++i)
                foreach (Transform child in list[i].transform.m_Children) list.Add(child.gameObject);
            return list;
        }

        // Runs a change of activeSelf or parent, then Awake/OnEnable or OnDisable where activeInHierarchy changed.
        internal static void ChangeActivation(GameObject go, Action change) {
            List<GameObject> nodes = Subtree(go);
            bool[] before = new bool[nodes.Count];
            for (int i = 0; i < nodes.Count; ++i) before[i] = nodes[i].activeInHierarchy;
            change();
            if (go.isAsset || go.destroyed) return;
            bool stopped = false;
            for (int i = 0; i < nodes.Count; ++i) {
                GameObject node = nodes[i];
                if (node.activeInHierarchy == before[i]) continue;
                foreach (Component c in node.components.ToArray()) {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null || b.destroyed) continue;
                    if (before[i]) {
                        stopped = true;
                        if (b.awoken && b.enabled) Call(b, "OnDisable");
                    } else if (node.activeInHierarchy) {
                        if (!b.awoken) Wake(b);
                        else if (b.enabled) Call(b, "OnEnable");
                    }
                }
            }
            if (stopped)
                foreach (Coroutine co in coroutines)
                    if (!co.owner.gameObject.activeInHierarchy) co.done = true;
        }

        internal static void ProcessDestroys() {
            while (pendingDestroy.Count > 0) {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(co => co.done || co.owner.destroyed);
        }

        // OnDisable / OnDestroy on behaviours that had awoken, then the objects count as null.
        internal static void DestroyNow(Object o) {
            if (o.destroyed) return;
            GameObject go = o as GameObject;
            Component comp = o as Component;
            if (go != null) {
                if (go.isAsset) { Log("Destroying assets is not permitted (" + go.name + ")."); return; }
                List<GameObject> nodes = Subtree(go);
                for (int i = 0; i < nodes.Count; ++i) {
                    bool active = nodes[i].activeInHierarchy;
                    foreach (Component c in nodes[i].components.ToArray()) {
                        MonoBehaviour b = c as MonoBehaviour;
                        if (b == null || !b.awoken || b.destroyed) continue;
                        if (active && b.enabled) Call(b, "OnDisable");
                        Call(b, "OnDestroy");
                    }
                }
                foreach (GameObject node in nodes) {
                    node.destroyed = true;
                    foreach (Component c in node.components) c.destroyed = true;
                }
                Transform parent = go.transform.m_Parent;
                if ((object)parent != null) parent.m_Children.Remove(go.transform);
            } else if (comp != null) {
                if (comp is Transform) { Log("Destroying the Transform component is not allowed (" + comp.name + ")."); return; }
                if (comp.gameObject.isAsset) return;
                MonoBehaviour b = comp as MonoBehaviour;
                if (b != null && b.awoken) {
                    if (b.enabled && comp.gameObject.activeInHierarchy) Call(b, "OnDisable");
                    Call(b, "OnDestroy");
                }
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
            } else {
                o.destroyed = true;
            }
        }

        // ---- scenes

        internal static void LoadScene(string name) {
            Action setUp;
            if (name == null || !EnginePlayer.scenes.TryGetValue(name, out setUp))
                throw new ArgumentException("Scene '" + name + "' is not in EnginePlayer.scenes.");
            ProcessDestroys();
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && (object)go.transform.m_Parent == null && !go.dontDestroy) DestroyNow(go);
            ProcessDestroys();
            Application.loadedLevelName = name;
            setUpDepth++;
            try {
                setUp();
            } finally {
                setUpDepth--;
            }
            if (setUpDepth > 0) return;
            while (pendingWake.Count > 0) {
                MonoBehaviour[] list = pendingWake.ToArray();
                pendingWake.Clear();
                foreach (MonoBehaviour b in list) Wake(b);
            }
        }

        internal static void ProcessLoad() {
            if (pendingLevel == null) return;
            string name = pendingLevel;
            AsyncOperation op = pendingLevelOp;
            pendingLevel = null;
            pendingLevelOp = null;
            LoadScene(name);
            if (op != null) op.isDone = true;
        }

        // ---- messages

        // To every MonoBehaviour of an active live object: a method of that name taking the value
        // (or nothing).
        internal static void SendMessage(GameObject go, string name, bool hasValue, object value, SendMessageOptions options) {
            bool received = false;
            if (!go.destroyed && !go.isAsset && go.activeInHierarchy) {
                foreach (Component c in go.components.ToArray()) {
                    if (!(c is MonoBehaviour) || c.destroyed) continue;
                    object[] args;
                    MethodInfo m = Pick(c.GetType(), name, hasValue, value, out args);
                    if (m == null) continue;
                    received = true;
                    Invoke(c, m, args);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Log("SendMessage " + name + " has no receiver on " + go.name + "!");
        }

        static MethodInfo Pick(Type type, string name, bool hasValue, object value, out object[] args) {
            MethodInfo[] methods = Methods(type, name);
            foreach (MethodInfo m in methods) {
                ParameterInfo[] ps = m.GetParameters();
                if (hasValue && ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) {
                    args = new object[] { value };
                    return m;
                }
            }
            foreach (MethodInfo m in methods) {
                if (m.GetParameters().Length == 0) { args = null; return m; }
            }
            foreach (MethodInfo m in methods) {
                ParameterInfo[] ps = m.GetParameters();
                if (!hasValue && ps.Length == 1) {
                    Type t = ps[0].ParameterType;
                    args = new object[] { t.IsValueType ? Activator.CreateInstance(t) : null };
                    return m;
                }
            }
            args = null;
            return null;
        }

        internal static void DeliverAndroidAnswers() {
            if (androidAnswers.Count == 0) return;
            KeyValuePair<string, string>[] answers = androidAnswers.ToArray();
            androidAnswers.Clear();
            foreach (KeyValuePair<string, string> a in answers)
                foreach (GameObject go in objects.ToArray())
                    SendMessage(go, a.Key, true, a.Value, SendMessageOptions.DontRequireReceiver);
        }

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if (routine == null) return null;
            GameObject go = owner.gameObject;
            if ((object)go == null || go.isAsset || go.destroyed || !go.activeInHierarchy) {
                Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs the coroutine to its next yield and notes what it waits for.
        static void Step(Coroutine co) {
            while (!co.done) {
                IEnumerator top = co.stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                } catch (Exception e) {
                    Log(e);
                    co.done = true;
                    return;
                }
                if (!more) {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                co.waitFrame = frame + 1;
                co.waitTime = y is WaitForSeconds ? Time.s_Time + ((WaitForSeconds)y).seconds : double.NegativeInfinity;
                co.waitOn = y is AsyncOperation || y is WWW || y is Coroutine ? y : null;
                return;
            }
        }

        static bool Ready(Coroutine co) {
            if (frame < co.waitFrame || Time.s_Time + 1e-6 < co.waitTime) return false;
            if (co.waitOn is AsyncOperation) return ((AsyncOperation)co.waitOn).isDone;
            if (co.waitOn is WWW) return ((WWW)co.waitOn).isDone;
            if (co.waitOn is Coroutine) return ((Coroutine)co.waitOn).done;
            return true;
        }

        internal static void RunCoroutines() {
            foreach (Coroutine co in coroutines.ToArray()) {
                if (co.done) continue;
                GameObject go = co.owner.gameObject;
                if (co.owner.destroyed || go.destroyed || !go.activeInHierarchy) co.done = true;
                else if (Ready(co)) Step(co);
            }
            coroutines.RemoveAll(co => co.done);
        }
    }
}
