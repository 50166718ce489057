/*
 * Makes one-unit-thick UI lines about one screen pixel thick. After the first frame it finds the
 * parent CanvasScaler and resizes once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Hairline : UIMonoBehaviour {

    LayoutElement elem;

    RectTransform rt;
    CanvasScaler scaler;

    IEnumerator Start() {
        yield return new WaitForEndOfFrame();
        scaler = transform.GetComponentInParent<CanvasScaler>();
        rt = rectTransform;
        elem = GetComponent<LayoutElement>();
        UpdateSize();
    }

    /// <summary>
    /// Height is checked before width, and only one axis changes. With a reference height of 1920
    /// on a 960-pixel screen, the line becomes 2 units; on a 3840-pixel screen, 0.5 is clamped up
    /// to 1.
    /// </summary>
    void UpdateSize() {
        Vector2 newSize = rt.sizeDelta;

        if (newSize.y == 1f) {
            float multY = scaler.referenceResolution.y / WanderlustPlatform.screenHeight;
            newSize.y = Mathf.Max(1f, multY);
            rt.sizeDelta = newSize;
            if (elem) {
                elem.preferredHeight = newSize.y;
            }
        }
        else if (newSize.x == 1f) {
            float multX = scaler.referenceResolution.x / WanderlustPlatform.screenWidth;
            newSize.x = Mathf.Max(1f, multX);
            rt.sizeDelta = newSize;
            if (elem) {
                elem.preferredWidth = newSize.x;
            }
        }
    }
}
