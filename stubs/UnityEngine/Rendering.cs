// Stand-in for the Unity engine's rendering side: renderers, materials, shaders, textures, meshes, colliders, cameras (not the engine; plain, nothing is drawn on a console host).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        bool m_Enabled = true;

        // One material of its own per renderer, made when first asked for.
        public Material material {
            get { return m_Material ?? (m_Material = new Material()); }
            set { m_Material = value; }
        }

        public int sortingOrder { get; set; }
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        internal override void AfterCopy() {
            if (m_Material != null) m_Material = (Material)m_Material.CloneObject();
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        Color m_Color = Color.white;
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Material : Object
    {
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

        internal Material() { }

        public Color color { get; set; } = Color.white;
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }
        public void SetVector(string propertyName, Vector4 vector) { m_Vectors[propertyName] = vector; }

        internal override Object CloneObject() {
            Material copy = (Material)MemberwiseClone();
            copy.m_Floats = new Dictionary<string, float>(m_Floats);
            copy.m_Vectors = new Dictionary<string, Vector4>(m_Vectors);
            return copy;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader() { }

        internal static void Forget() { s_Shaders.Clear(); }

        public static Shader Find(string name) {
            Shader s;
            // Unlike Unity, whose Shader.Find gives null for an unknown name, this stub makes and
            // caches a shader for any name.
            if (!s_Shaders.TryGetValue(name, out s)) {
                s = new Shader();
                s.name = name;
                s_Shaders[name] = s;
            }
            return s;
        }
    }

    // A blank (missing art) has no pixels: 0 x 0.
    public class Texture : Object
    {
        public virtual int width { get { return 0; } set { } }
        public virtual int height { get { return 0; } set { } }
    }

    public class Texture2D : Texture
    {
        int m_Width, m_Height;

        internal Texture2D() { }
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }

        public override int width { get { return m_Width; } set { m_Width = value; } }
        public override int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// Public arrays shared by reference, while Unity's Mesh properties hand back copies that
        /// must be assigned back.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];

        public void Clear() {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
            colors = new Color[0];
            triangles = new int[0];
        }

        /// <summary>
        /// Empty here, while Unity works out the bounds from the vertices.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh mesh {
            get { return m_Mesh ?? (m_Mesh = new Mesh()); }
            set { m_Mesh = value; }
        }

        internal override void AfterCopy() {
            if (m_Mesh != null) m_Mesh = (Mesh)m_Mesh.CloneObject();
        }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    // An orthographic camera looking down +z from its position (its rotation is not used).
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        // The first live, active, enabled camera.
        public static Camera main {
            get {
                // No tag is checked, while Unity's Camera.main takes an enabled camera tagged
                // MainCamera.
                Camera[] all = allCameras;
                return all.Length > 0 ? all[0] : null;
            }
        }

        public static Camera[] allCameras {
            get {
                List<Camera> found = new List<Camera>();
                foreach (Component c in Engine.components) {
                    Camera cam = c as Camera;
                    if (cam != null && Engine.Runnable(cam)) found.Add(cam);
                }
                return found.ToArray();
            }
        }

        static float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 c = transform.position;
            return new Vector3(((position.x - c.x) / (orthographicSize * aspect) + 1f) / 2f,
                ((position.y - c.y) / orthographicSize + 1f) / 2f, position.z - c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            Vector3 c = transform.position;
            float vx = Screen.width > 0 ? position.x / Screen.width : 0f, vy = Screen.height > 0 ? position.y / Screen.height : 0f;
            return new Vector3(c.x + (vx * 2f - 1f) * orthographicSize * aspect, c.y + (vy * 2f - 1f) * orthographicSize, c.z + position.z);
        }
    }
}
