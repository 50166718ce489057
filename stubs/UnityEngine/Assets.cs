// Stand-in for Unity's asset types (UnityEngine): Texture, Texture2D, Sprite, Material, Shader, Mesh, TextAsset.
// Art is a blank placeholder with a size; materials keep their colour and properties as state.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        // A placeholder has no picture: every pixel is clear.
        public Color GetPixel(int x, int y) => Color.clear;
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
        internal static Sprite Blank(string name) => Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    }

    public partial class Shader : Object
    {
        static readonly List<string> ids = new List<string>();
        /// <summary>
        /// IDs are list positions that count up from 0 in order of first use, where Unity's IDs are
        /// opaque numbers.
        /// </summary>
        public static int PropertyToID(string name) { if (!ids.Contains(name)) ids.Add(name); return ids.IndexOf(name); }
        public static Shader Find(string name) => new Shader { name = name };
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; properties = new Dictionary<string, object>(source.properties); name = source.name; }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get; set; }
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out var v) ? (Color)v : Color.white;
        public void SetFloat(string name, float value) => properties[name] = value;
        /// <summary>
        /// A value set by ID is kept apart from one set by name, so GetFloat with that name does
        /// not see it; in Unity both reach the same property.
        /// </summary>
        public void SetFloat(int id, float value) => properties["#" + id] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out var v) ? (float)v : 0f;
        /// <summary>
        /// Answers from what has been set, plus _Color, rather than from the shader's properties as
        /// Unity does.
        /// </summary>
        public bool HasProperty(string name) => properties.ContainsKey(name) || name == "_Color";
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// Normals are dropped, unlike Unity, which keeps them on the mesh.
        /// </summary>
        public void SetNormals(List<Vector3> inNormals) { }
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
    }

    public partial class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
        public override string ToString() => text;
    }
}
