// Stand-in for Unity's UIVertex and TextAnchor (UnityEngine): a UI mesh vertex, and where text and layout children
// anchor.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
