// Stand-in for Unity's TextCore FaceInfo (UnityEngine.TextCore): a font face's metrics in points.
namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float pointSize { get; set; }
        public float lineHeight { get; set; }
        public float ascentLine { get; set; }
        public float descentLine { get; set; }
    }
}
