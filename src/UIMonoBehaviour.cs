/*
 * Shortcuts that cast the transform and its parent to RectTransform; a plain Transform throws.
 */
using UnityEngine;

public class UIMonoBehaviour : MonoBehaviour {

    public RectTransform rectTransform {
        get {
            return (RectTransform)transform;
        }
    }

    public RectTransform rectParent {
        get {
            return (RectTransform)transform.parent;
        }
    }
}
