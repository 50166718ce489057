/*
 * Resizes and moves its own RectTransform so it covers the world-space bounding box of the active
 * listed rect transforms, plus padding. The same recalculation runs when the component is enabled,
 * when its rect changes, and when the layout system asks for horizontal or vertical layout. The
 * world corners are converted through screen space into the parent's local coordinates.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomSizeFitter : UIBehaviour, ILayoutController, ILayoutSelfController
{
    public RectTransform[] rectTransforms;
    public RectOffset padding;

    void Recalc()
    {
        var points = new UnityEngine.Vector3[4];
        UnityEngine.Vector3? min = null;
        UnityEngine.Vector3? max = null;
        // Only rects whose own active flag is set count. Corner 0 is the lowest and corner 2 the
        // highest, so min and max grow into one box. For example, rects (0,0)-(10,5) and
        // (4,-2)-(8,3) give min (0,-2) and max (10,5).
        for (int i = 0; i < rectTransforms.Length; i++)
        {
            var rt = rectTransforms[i];
            if (rt.gameObject.activeSelf)
            {
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right.
                rt.GetWorldCorners(points);
                min = min == null ? points[0] : UnityEngine.Vector3.Min(min.Value, points[0]);
                max = max == null ? points[2] : UnityEngine.Vector3.Max(max.Value, points[2]);
            }
        }

        // With no active rects there is no box, and the transform is left unchanged.
        if (min == null || max == null)
        {
            return;
        }

        var rectTransform = (UnityEngine.RectTransform)transform;
        var parentRT = (UnityEngine.RectTransform)transform.parent;

        // A zero pivot puts anchoredPosition at the lower-left corner, so the converted min corner
        // can be used directly as the position.
        rectTransform.pivot = UnityEngine.Vector2.zero;

        var camera = GetComponentInParent<UnityEngine.Camera>();

        UnityEngine.Vector2 localPosition = UnityEngine.Vector2.zero;
        var pos = rectTransform.anchoredPosition;
        var size = rectTransform.sizeDelta;

        var screenPoint = UnityEngine.RectTransformUtility.WorldToScreenPoint(camera, min.Value);
        // If a conversion fails, the current position or size is kept.
        if (UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, screenPoint, camera, out localPosition))
        {
            pos = localPosition;
        }

        screenPoint = UnityEngine.RectTransformUtility.WorldToScreenPoint(camera, max.Value);
        if (UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, screenPoint, camera, out localPosition))
        {
            // Size is the max corner minus the min corner, both in the parent's local units.
            size = localPosition - pos;
        }

        // Padding moves the origin left and down and adds both sides to the size. For example,
        // left 5 and right 3 widen the box by 8.
        rectTransform.anchoredPosition = pos - new UnityEngine.Vector2(padding.left, padding.bottom);
        rectTransform.sizeDelta = size + new UnityEngine.Vector2(padding.left + padding.right, padding.bottom + padding.top);
    }

    protected override void OnEnable()
    {
        Recalc();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        Recalc();
    }

    public virtual void SetLayoutHorizontal()
    {
        Recalc();
    }

    public virtual void SetLayoutVertical()
    {
        Recalc();
    }
}
