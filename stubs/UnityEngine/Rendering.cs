// Stand-in for the Unity engine (UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, MeshFilter,
// Mesh, Material, Shader, Texture, Texture2D, Sprite, Font, GUIText, TextMesh): state only, nothing is drawn.
// Renderer.material gives each renderer its own copy of its shared material on first read, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> ms_Shaders = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        // A shader with that name (the same object for the same name); null for a null or empty name.
        public static Shader Find(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;
            Shader shader;
            if (!ms_Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                ms_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();

        // The renderer whose material read made this copy (Renderer.material).
        internal Renderer m_InstanceOwner;

        // A blank material (what a placeholder asset is): white main colour, no shader.
        public Material()
        {
            m_Colors["_Color"] = Color.white;
        }

        public Material(Shader shader) : this()
        {
            this.shader = shader;
            if (shader != null)
                name = shader.name;
        }

        // A copy of source's shader and properties.
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_TextureScales = new Dictionary<string, Vector2>(source.m_TextureScales);
        }

        public Shader shader { get; set; }

        // The "_Color" property.
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        public Color GetColor(string name)
        {
            Color value;
            m_Colors.TryGetValue(name, out value);
            return value;
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

        public void SetTextureScale(string name, Vector2 value) { m_TextureScales[name] = value; }

        // (1, 1) until set, as in Unity.
        public Vector2 GetTextureScale(string name)
        {
            Vector2 value;
            return m_TextureScales.TryGetValue(name, out value) ? value : new Vector2(1f, 1f);
        }
    }

    public class Texture : Object
    {
        protected Texture()
        {
        }

        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        // A blank placeholder texture (no pixels).
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        // A blank placeholder sprite.
        public Sprite()
        {
        }
    }

    public class Font : Object
    {
        private Material m_Material;

        public Font()
        {
        }

        // The font's own material (made on first read).
        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material();
                    m_Material.name = "Font Material";
                }
                return m_Material;
            }
        }
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private int[] m_Triangles = new int[0];
        private Vector3[] m_Normals = new Vector3[0];

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
        }

        public Bounds bounds { get; set; }

        // The box around the vertices.
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices)
                b.Encapsulate(v);
            bounds = b;
        }

        // Each vertex normal is the normalised sum of the face normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += face;
                normals[b] += face;
                normals[c] += face;
            }
            for (int i = 0; i < normals.Length; i++)
                normals[i] = normals[i].normalized;
            m_Normals = normals;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField]
        private Mesh m_Mesh;

        public Mesh mesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private Material m_SharedMaterial;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; }
        }

        // Reading gives this renderer's own copy of sharedMaterial, made on the first read and named
        // "<name> (Instance)" (a renderer without a material gets a blank one); writing assigns the material as
        // is, so that the next read copies it again. The copy remembers its renderer: a clone made by
        // Instantiate shares the original's copy until its own first read, which copies it again, as in Unity.
        public Material material
        {
            get
            {
                if (m_SharedMaterial == null || !ReferenceEquals(m_SharedMaterial.m_InstanceOwner, this))
                {
                    Material copy = m_SharedMaterial == null ? new Material() : new Material(m_SharedMaterial);
                    copy.name = (m_SharedMaterial == null ? "Default-Material" : m_SharedMaterial.name) + " (Instance)";
                    copy.m_InstanceOwner = this;
                    m_SharedMaterial = copy;
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField]
        private Transform[] m_Bones = new Transform[0];

        [SerializeField]
        private Transform m_RootBone;

        public Transform[] bones
        {
            get { return (Transform[])m_Bones.Clone(); }
            set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        public Transform rootBone
        {
            get { return m_RootBone; }
            set { m_RootBone = value; }
        }
    }

    public class LineRenderer : Renderer
    {
        // Two points at the origin until told otherwise, as a new LineRenderer in Unity.
        [SerializeField]
        private Vector3[] m_Positions = new Vector3[2];

        [SerializeField]
        private Color m_StartColor = Color.white;

        [SerializeField]
        private Color m_EndColor = Color.white;

        [SerializeField]
        private float m_StartWidth = 1f;

        [SerializeField]
        private float m_EndWidth = 1f;

        // Keeps the existing points; new ones start at the origin.
        public void SetVertexCount(int count)
        {
            Array.Resize(ref m_Positions, Math.Max(0, count));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }

        public void SetColors(Color start, Color end)
        {
            m_StartColor = start;
            m_EndColor = end;
        }

        public void SetWidth(float start, float end)
        {
            m_StartWidth = start;
            m_EndWidth = end;
        }
    }

    public class GUIText : Behaviour
    {
        [SerializeField]
        private string m_Text = String.Empty;

        [SerializeField]
        private Material m_Material;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        // The material the text draws with (a blank one, made on first read).
        public Material material
        {
            get
            {
                if (m_Material == null)
                    m_Material = new Material();
                return m_Material;
            }
        }
    }

    // As in Unity, a TextMesh draws through a MeshRenderer on its object, which AddComponent adds with it.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        [SerializeField]
        private string m_Text = String.Empty;

        [SerializeField]
        private Font m_Font;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }
    }
}
