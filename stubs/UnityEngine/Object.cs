// Stand-in for the Unity engine's Object: names, null-like destroyed objects, Instantiate, Destroy, Find (not the engine; plain, runs the game's code on a console host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    public class Object
    {
        string m_Name = "";
        internal bool destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        // Destroyed objects compare equal to null, like Unity's.
        internal static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object x, Object y) {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Copy of a plain asset (Material, Mesh...); GameObjects are copied by Instantiate.
        internal virtual Object CloneObject() { return (Object)MemberwiseClone(); }

        public static Object Instantiate(Object original) {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component) source = ((Component)original).gameObject;
            if (source == null) return original.CloneObject();
            return new Cloner().Copy(source, original);
        }

        // Taken out at the end of the frame (the whole hierarchy for a GameObject).
        public static void Destroy(Object obj) {
            if (IsNull(obj)) return;
            Engine.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static Object FindObjectOfType(Type type) {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        // Live objects active in the hierarchy; the array has the asked element type (so `as T[]` works).
        public static Object[] FindObjectsOfType(Type type) {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.objects) {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            Object[] result = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, found.Count) : new Object[found.Count];
            for (int i = 0; i < found.Count; ++i) result[i] = found[i];
            return result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return (T[])FindObjectsOfType(typeof(T));
        }
    }

    // Instantiate: copies a hierarchy, its components and their fields; references into the
    // copied hierarchy are pointed at the copies.
    sealed class Cloner
    {
        const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();
        static readonly Dictionary<Type, List<FieldInfo>> s_DelegateFields = new Dictionary<Type, List<FieldInfo>>();
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly Dictionary<object, object> m_Map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        readonly List<Component> m_Sources = new List<Component>();

        public Object Copy(GameObject source, Object original) {
            GameObject copy = CopyTree(source, null);
            copy.name = source.name + "(Clone)";
            foreach (Component src in m_Sources) {
                Component dst = (Component)m_Map[src];
                // Every instance field declared below Component is copied, including private and
                // non-serialised fields and dictionaries, whereas Unity's Instantiate carries over
                // only serialised fields and leaves the rest at their initial values.
                foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, Remap(f.GetValue(src), 0));
                dst.AfterCopy();
            }
            if (!copy.isAsset) Engine.WakeTree(copy);
            return (Object)m_Map[original];
        }

        GameObject CopyTree(GameObject src, Transform parent) {
            GameObject dst = new GameObject(src.name);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.layer = src.layer;
            Transform st = src.transform, dt = dst.transform;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            if (parent != null) {
                dt.m_Parent = parent;
                parent.m_Children.Add(dt);
            }
            m_Map[src] = dst;
            m_Map[st] = dt;
            foreach (Component c in src.components) {
                if (c is Transform || c.destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(nc);
                m_Map[c] = nc;
                m_Sources.Add(c);
            }
            foreach (Transform child in st.m_Children.ToArray()) CopyTree(child.gameObject, dt);
            return dst;
        }

        // Instance fields of the type and its bases below Component (engine bookkeeping is not copied).
        static List<FieldInfo> Fields(Type type) {
            List<FieldInfo> list;
            if (s_Fields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(kFields))
                    if (!f.IsLiteral) list.Add(f);
            s_Fields[type] = list;
            return list;
        }

        static List<FieldInfo> DelegateFields(Type type) {
            List<FieldInfo> list;
            if (s_DelegateFields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(kFields))
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            s_DelegateFields[type] = list;
            return list;
        }

        // depth 0: a field's value; 1: an element of a copied list or array.
        object Remap(object v, int depth) {
            if (v == null) return null;
            object mapped;
            if (v is Object) return m_Map.TryGetValue(v, out mapped) ? mapped : v;
            if (v is Delegate) return Rebind((Delegate)v);
            Type t = v.GetType();
            if (v is string || t.IsValueType) return v;
            if (depth == 0) {
                Array a = v as Array;
                if (a != null) {
                    Array c = (Array)a.Clone();
                    if (a.Rank == 1)
                        for (int i = 0; i < a.Length; ++i) c.SetValue(Remap(a.GetValue(i), 1), i);
                    return c;
                }
                if (t.IsGenericType && t.Namespace == "System.Collections.Generic") return CloneCollection(v, t);
            }
            // A plain object holding delegates aimed into the copy (like NGUI's EventDelegate) is copied.
            foreach (FieldInfo f in DelegateFields(t)) {
                Delegate d = (Delegate)f.GetValue(v);
                if (d == null || ReferenceEquals(Rebind(d), d)) continue;
                object copy = s_MemberwiseClone.Invoke(v, null);
                foreach (FieldInfo g in DelegateFields(t)) g.SetValue(copy, Rebind((Delegate)g.GetValue(v)));
                return copy;
            }
            // Any other reference-type object is shared by the original and the copy here, whereas
            // Unity gives the copy its own instance of a serialisable class held in a field.
            return v;
        }

        object CloneCollection(object v, Type t) {
            if (t.GetGenericTypeDefinition() == typeof(List<>)) {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) copy.Add(Remap(e, 1));
                return copy;
            }
            Type[] args = t.GetGenericArguments();
            ConstructorInfo ctor = null;
            if (args.Length == 2) ctor = t.GetConstructor(new[] { typeof(IDictionary<,>).MakeGenericType(args) });
            if (ctor == null && args.Length == 1 && t.GetGenericTypeDefinition() != typeof(Stack<>))
                ctor = t.GetConstructor(new[] { typeof(IEnumerable<>).MakeGenericType(args) });
            return ctor != null ? ctor.Invoke(new[] { v }) : v;
        }

        Delegate Rebind(Delegate d) {
            if (d == null) return null;
            bool changed = false;
            Delegate result = null;
            foreach (Delegate one in d.GetInvocationList()) {
                object target;
                Delegate next = one;
                if (one.Target != null && m_Map.TryGetValue(one.Target, out target)) {
                    next = Delegate.CreateDelegate(d.GetType(), target, one.Method);
                    changed = true;
                }
                result = Delegate.Combine(result, next);
            }
            return changed ? result : d;
        }
    }
}
