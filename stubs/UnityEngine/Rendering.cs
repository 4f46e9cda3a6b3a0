// Stand-in for the engine's rendering objects (Sprite, Shader, Material, Renderer and its kinds, Mesh):
// plain holders of values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bones2 = 2,
        Bones4 = 4
    }

    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = pivot;
            s.m_PixelsPerUnit = pixelsPerUnit;
            return s;
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public Rect textureRect { get { return m_Rect; } }
        public Vector2 pivot { get { return m_Pivot; } }
    }

    public class Shader : Object
    {
        static Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader s;
            // Any name gives a shader in this stub, made on first request and kept for later calls
            // with that name, whereas Unity returns null for a shader it cannot find.
            if (!s_Shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                s_Shaders[name] = s;
            }
            return s;
        }

    }

    // A material holds its shader and the properties set on it, and gives them back.
    public class Material : Object
    {
        Dictionary<string, object> m_Props = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            m_Props = new Dictionary<string, object>(source.m_Props);
            name = source.name;
        }

        internal Material() { }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        T Get<T>(string name, T def)
        {
            object v;
            return m_Props.TryGetValue(name, out v) && v is T ? (T)v : def;
        }

        public void SetTexture(string name, Texture value) { m_Props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetFloat(string name, float value) { m_Props[name] = value; }
        public float GetFloat(string name) { return Get<float>(name, 0f); }
        public void SetInt(string name, int value) { m_Props[name] = (float)value; }
        public int GetInt(string name) { return (int)Get<float>(name, 0f); }
        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name, Color.white); }

        // Nothing is drawn: there is no pass to set.
        public bool SetPass(int pass) { return true; }

        internal override Object CloneObject()
        {
            Material copy = (Material)base.CloneObject();
            copy.m_Props = new Dictionary<string, object>(m_Props);
            return copy;
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_MaterialsCopied;

        public bool enabled { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }

        public Renderer()
        {
            enabled = true;
            sortingLayerName = "Default";
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        // The renderer's own copies of its materials, made the first time they are asked for.
        public Material material
        {
            get
            {
                Material[] m = materials;
                return m.Length > 0 ? m[0] : null;
            }
            set
            {
                sharedMaterial = value;
                m_MaterialsCopied = true;
            }
        }

        public Material[] materials
        {
            get
            {
                if (!m_MaterialsCopied)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]);
                    m_MaterialsCopied = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = (Material[])value.Clone();
                m_MaterialsCopied = true;
            }
        }

        internal override Object CloneObject()
        {
            Renderer copy = (Renderer)base.CloneObject();
            copy.m_Materials = (Material[])m_Materials.Clone();
            return copy;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public SpriteRenderer()
        {
            color = Color.white;
        }

        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public bool flipX { get; set; }
        public Vector2 size { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public SkinQuality quality { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public float widthMultiplier { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public bool loop { get; set; }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, value); }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }

    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; }
        public float widthMultiplier { get; set; }

        public void Clear() { }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// A new mesh, or one after Clear, gives null from these properties in this stub, whereas
        /// Unity gives empty arrays.
        /// </summary>
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public int[] triangles { get; set; }

        public void Clear()
        {
            vertices = null;
            uv = null;
            colors = null;
            triangles = null;
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        /// <summary>
        /// Topology and submesh are ignored in this stub and the indices are stored as triangles,
        /// whereas Unity keeps the topology given for each submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text); }

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text
        {
            get
            {
                int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
            }
        }

        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString() { return text; }
    }
}
