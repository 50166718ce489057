/*
 * Applies per-platform layout overrides once at Start: each modifier whose platform matches the
 * current one sets the RectTransform height or one padding side of a
 * HorizontalOrVerticalLayoutGroup on the same object. Entries are applied in array order, so a
 * later matching entry of the same type wins. Padding values are truncated to int, so 12.7 becomes
 * 12.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlatformUIModifier : UIMonoBehaviour
{
    public PlatformModifier[] modifiers;
    
    void Start()
    {
        foreach (var m in modifiers)
        {
            if (m.platform == WanderlustPlatform.currentPlatform)
            {
                switch (m.modifierType)
                {
                    case PlatformModifierType.height:
                        rectTransform.SetHeight(m.value);
                        break;
                    case PlatformModifierType.layoutGroupPaddingBottom:
                        GetComponent<HorizontalOrVerticalLayoutGroup>().padding.bottom = (int) m.value;
                        break;
                    case PlatformModifierType.layoutGroupPaddingTop:
                        GetComponent<HorizontalOrVerticalLayoutGroup>().padding.top = (int) m.value;
                        break;
                    case PlatformModifierType.layoutGroupPaddingLeft:
                        GetComponent<HorizontalOrVerticalLayoutGroup>().padding.left = (int) m.value;
                        break;
                    case PlatformModifierType.layoutGroupPaddingRight:
                        GetComponent<HorizontalOrVerticalLayoutGroup>().padding.right = (int) m.value;
                        break;
                }
            }
        }
    }
}
