// Stand-in for the Unity engine's Transform: the hierarchy and local/world placement (not the engine; plain, runs the game's code on a console host).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        // Setting it keeps the world placement, like Unity's `transform.parent = x`.
        public Transform parent {
            get { return m_Parent; }
            set {
                Transform p = value;
                if ((object)p == m_Parent) return;
                for (Transform t = p; (object)t != null; t = t.m_Parent)
                    if ((object)t == this) throw new InvalidOperationException("Cannot make a transform a child of itself.");
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                Engine.ChangeActivation(gameObject, () => {
                    if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
                    m_Parent = p;
                    if ((object)p != null) p.m_Children.Add(this);
                    position = pos;
                    rotation = rot;
                    m_LocalScale = (object)p == null ? scale : Divide(scale, p.lossyScale);
                });
            }
        }

        internal Vector3 lossyScale {
            get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 position {
            get {
                if ((object)m_Parent == null) return m_LocalPosition;
                // The parent's scale is applied as lossyScale before its world rotation. Under a
                // rotated ancestor with non-uniform scale this differs from Unity, which composes
                // the full matrices.
                return m_Parent.position + m_Parent.rotation * Vector3.Scale(m_Parent.lossyScale, m_LocalPosition);
            }
            set {
                if ((object)m_Parent == null) { m_LocalPosition = value; return; }
                Vector3 local = Quaternion.Inverse(m_Parent.rotation) * (value - m_Parent.position);
                m_LocalPosition = Divide(local, m_Parent.lossyScale);
            }
        }

        public Quaternion rotation {
            get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
            set { if (value.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(value, Vector3.up); }
        }

        public Transform root {
            get {
                Transform t = this;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index) {
            if (index < 0 || index >= m_Children.Count) throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            return m_Children[index];
        }

        // A child by name, inactive ones too; "a/b" goes down the path.
        public Transform Find(string name) {
            Transform t = this;
            foreach (string part in name.Split('/')) {
                Transform next = null;
                foreach (Transform child in t.m_Children)
                    if (!child.destroyed && child.gameObject.name == part) { next = child; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        // Over a snapshot, so the loop body may move children.
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        static Vector3 Divide(Vector3 a, Vector3 b) {
            return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
        }
    }
}
