// Stand-in for TextMesh Pro's TMP_FontAsset (TMPro): a font's face metrics. The default one has point size 100,
// line height 120, ascent 90 and descent -30, so a line is 1.2 times the font size.
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public FaceInfo faceInfo = new FaceInfo { pointSize = 100, lineHeight = 120, ascentLine = 90, descentLine = -30 };
    }
}
