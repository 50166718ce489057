// Stand-in for Unity's canvas types (UnityEngine): Canvas, CanvasGroup, CanvasRenderer hold their settings; nothing
// is drawn. A CanvasGroup's interactable reaches the Selectables below it (Selectable.IsInteractable).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        [SerializeField] Camera m_Camera;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] int m_SortingOrder;

        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        /// A nested canvas with overrideSorting is drawn by its own sortingOrder, not within its parent's.
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }

    public class CanvasRenderer : Component
    {
        // Nothing is rendered here, so no material is ever set on a CanvasRenderer.
        public Material GetMaterial() => null;
    }
}
