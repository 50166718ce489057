// Stand-in for Unity's RectTransform and Vector4 (UnityEngine), the members the UI code calls: the corner order of
// GetWorldCorners, ForceUpdateRectTransforms (nothing to update: rect follows sizeDelta at once), and reading a
// Vector4 (a text's margin) by index.
namespace UnityEngine
{
    public partial class RectTransform
    {
        public enum Corner { BottomLeft = 0, TopLeft = 1, TopRight = 2, BottomRight = 3 }

        public void ForceUpdateRectTransforms() { }
    }

    public partial struct Vector4
    {
        public float this[int index] => index switch { 0 => x, 1 => y, 2 => z, 3 => w, _ => throw new System.IndexOutOfRangeException("Invalid Vector4 index!") };
    }
}
