// Stand-in for Unity's rendering components (UnityEngine): Renderer, MeshRenderer, MeshFilter, SpriteRenderer and
// Gizmos as state only; nothing is drawn.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
}

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material instance;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        // Like Unity, reading `material` makes this renderer's own copy of the shared material.
        public Material material
        {
            get
            {
                if (instance == null && sharedMaterial != null) sharedMaterial = instance = new Material(sharedMaterial);
                return instance;
            }
            set => sharedMaterial = instance = value;
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public partial class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
