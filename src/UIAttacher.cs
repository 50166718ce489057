/*
 * A pooled UI element that follows another RectTransform, placing itself to the right or below it.
 * It stretches so it is never shorter or narrower than the target. Once its target is cleared,
 * Update returns it to ObjectPool.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UIAttacher : MonoBehaviour, IPoolable {

    public TextAnchor anchor;
    public bool specialAnchorOnTheRight;

    RectTransform rectTransform;
    public Vector2 offset = Vector2.zero;

    RectTransform _attach;
    public RectTransform attach {
        get {
            return _attach;
        }
        set {

            _attach = value;

            // A new target repositions at once instead of waiting for the next frame.
            if (value != null) {
                Update();
            }
        }
    }

    public void OnDispose() {
        attach = null;
    }

    public void OnSpawn() {

    }

    void Awake() {
        rectTransform = (RectTransform)transform;
    }

    void Update() {

        if (attach == null) {
            ObjectPool.Despawn(transform);
            return;
        }

        var rect = attach.rect;

        // This mode uses only the target's rect, not its anchored position, and sets the y
        // position to 0 plus the offset.
        if (specialAnchorOnTheRight) {
            rectTransform.pivot = new Vector2(0f, 0.5f);
            var pos = new Vector2(rect.xMax, 0f) + offset;
            rectTransform.anchoredPosition = pos;

            rectTransform.SetHeight(Mathf.Max(rectTransform.GetHeight(), attach.GetHeight()));
        } else { 

            if (anchor == TextAnchor.LowerCenter) {

                rectTransform.pivot = new Vector2(0.5f, 1f);
                // A target at (100, 50) with rect from y -20 to 20 and centre x 0 places this at
                // (100, 30), hanging from its top-centre pivot.
                var pos = attach.anchoredPosition + new Vector2(rect.center.x, rect.yMin) + offset;
                rectTransform.anchoredPosition = pos;

                rectTransform.SetWidth(Mathf.Max(rectTransform.GetWidth(), attach.GetWidth()));

            } else if (anchor == TextAnchor.MiddleRight) {

                rectTransform.pivot = new Vector2(0f, 0.5f);
                var pos = attach.anchoredPosition + new Vector2(rect.xMax, rect.center.y) + offset;
                rectTransform.anchoredPosition = pos;

                rectTransform.SetHeight(Mathf.Max(rectTransform.GetHeight(), attach.GetHeight()));

            } else {
                // Other anchors leave the position and size unchanged.
                Debug.LogError("Unsupported anchor");
            }
        }
    }
}
