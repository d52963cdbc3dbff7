// Stand-in for the Unity engine's GameObject (not the engine; plain, runs the game's code on a console host).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal readonly bool isAsset;     // built by EnginePlayer.BuildAsset: inert
        internal bool dontDestroy;
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            isAsset = Engine.assetMode > 0;
            if (!isAsset) Engine.objects.Add(this);
            m_Transform = new Transform();
            Attach(m_Transform);
        }

        internal void Attach(Component c) {
            c.m_GameObject = this;
            components.Add(c);
            if (!isAsset) Engine.components.Add(c);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept as the layer in this stub, while Unity accepts only 0 to 31 and reports
        /// an error for other values.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy {
            get {
                for (GameObject g = this; ; g = g.m_Transform.m_Parent.gameObject) {
                    if (!g.m_ActiveSelf) return false;
                    if ((object)g.m_Transform.m_Parent == null) return true;
                }
            }
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        // Activating runs Awake (first time) and OnEnable; deactivating runs OnDisable and stops coroutines.
        public void SetActive(bool value) {
            if (m_ActiveSelf == value) return;
            Engine.ChangeActivation(this, () => m_ActiveSelf = value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponent(Type type) {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && !isAsset && activeInHierarchy) Engine.Wake(b);
            return c;
        }

        public Component GetComponent(Type type) {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() {
            foreach (Component c in components)
                if (!c.destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public T[] GetComponents<T>() {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T) found.Add((T)(object)c);
            return found.ToArray();
        }

        // Itself first, then its children depth first; only objects active in the hierarchy (Unity's default).
        public T GetComponentInChildren<T>() {
            return activeInHierarchy ? InChildren<T>(this) : default(T);
        }

        static T InChildren<T>(GameObject go) {
            if (!go.m_ActiveSelf) return default(T);
            T found = go.GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in go.m_Transform.m_Children) {
                found = InChildren<T>(child.gameObject);
                if (found != null) return found;
            }
            return default(T);
        }

        // Itself and every descendant, inactive ones included.
        public T[] GetComponentsInChildren<T>() {
            // Unity's parameterless GetComponentsInChildren leaves out inactive descendants; this
            // stub returns their components as well, so it can find more components than the
            // engine would.
            List<T> found = new List<T>();
            AllInChildren(this, found);
            return found.ToArray();
        }

        static void AllInChildren<T>(GameObject go, List<T> found) {
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.m_Transform.m_Children) AllInChildren(child.gameObject, found);
        }

        // An active live object by name; "a/b" names b under a ("/a/b": a is a root).
        public static GameObject Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.objects) {
                if (go.destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                Transform t = go.m_Transform;
                int i = parts.Length - 1;
                for (; i >= 0 && t != null && t.gameObject.name == parts[i]; --i) t = t.m_Parent;
                if (i < 0 && (!rooted || t == null)) return go;
            }
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options) {
            Engine.SendMessage(this, methodName, false, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            Engine.SendMessage(this, methodName, true, value, options);
        }
    }
}
