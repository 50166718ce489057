/*
 * Plain holder for a set of RectTransform layout values (anchors, pivot and size delta), filled
 * through its constructor.
 */
using UnityEngine;

public class RectTransformSettings
{
    public Vector2 anchorMin;
    public Vector2 anchorMax;
    public Vector2 pivot;
    public Vector2 sizeDelta;

    public RectTransformSettings(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 sizeDelta)
    {
        this.anchorMin = anchorMin;
        this.anchorMax = anchorMax;
        this.pivot = pivot;
        this.sizeDelta = sizeDelta;
    }
}
