// Stand-in for Unity's RectTransform (UnityEngine): anchors, pivot, anchoredPosition and sizeDelta as stored state;
// rect, localPosition and world corners computed from them and the parent's rect (no layout engine).
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        Rect ParentRect => parentT is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 Size { get { var pr = ParentRect.size; return sizeDelta + Vector2.Scale(pr, anchorMax - anchorMin); } }
        // Where the anchors put the pivot, in the parent's local space.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }

        public Rect rect { get { var s = Size; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
        public override Vector3 localPosition
        {
            get { var p = AnchorReference + anchoredPosition; return new Vector3(p.x, p.y, localPos.z); }
            set { anchoredPosition = (Vector2)value - AnchorReference; localPos.z = value.z; }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        public void ForceUpdateRectTransforms() { }
        /// <summary>
        /// Unity logs an error and returns when the array is null or has fewer than four elements;
        /// this stub writes four elements straight away and throws on such an array.
        /// </summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
