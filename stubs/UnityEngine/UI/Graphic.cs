// Stand-in for Unity's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image and Text hold their state
// (colour, sprite, fill, text…); nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        static Material s_DefaultMaterial; // what a Graphic without its own material draws with
        /// <summary>
        /// Without its own material this gives a shared material with a null shader, unlike Unity's
        /// default UI material.
        /// </summary>
        public virtual Material material { get => m_Material != null ? m_Material : s_DefaultMaterial ??= new Material((Shader)null); set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Does nothing here; in Unity it marks the mesh for a rebuild at the next canvas update.
        /// </summary>
        public virtual void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment;

        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
    }
}
