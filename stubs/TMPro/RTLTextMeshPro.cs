// Stand-in for RTLTMPro's RTLTextMeshPro (RTLTMPro): a right-to-left TextMeshProUGUI; here it holds text like its base.
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI { }
}
