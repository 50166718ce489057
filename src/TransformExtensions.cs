/*
 * Transform helpers: a recursive name search, a check for an untouched local transform, and
 * viewport-space bounds and visibility tests for UI rectangles. The callers supply the buffer of
 * four corners.
 */
using UnityEngine;

public static class TransformExtensions {

    /// <summary>
    /// Direct children are checked before deeper ones; deeper levels are searched depth-first in
    /// child order, and the first match is returned.
    /// </summary>
    public static Transform FindRecursive(this Transform me, string name) {
        //In this transform, find a child with the given name...
        Transform t = me.Find(name);
        if (t != null) {
            return t; //...and return it.
        }

        //If we didn't find it, search recursively in all children.
        foreach (Transform child in me) {
            //Recursively search this child and all its descendant for the given name.
            Transform t2 = child.FindRecursive(name);
            if (t2 != null) {
                return t2; //return if we found it
            }
        }

        //We haven't found it here or in the children. Give up, return null.
        return null;
    }

    public static bool IsIdentity(this Transform transform) {

        return transform.localScale == Vector3.one &&
            transform.localRotation == Quaternion.identity &&
            transform.localPosition == Vector3.zero;
    }

    public static Rect GetRectInViewportSpace(this RectTransform transform, Camera camera, Vector3[] buffer, bool isBufferEmpty = true) {

        // When false, the buffer is taken to hold viewport points already and is reused without
        // recomputing.
        if (isBufferEmpty) {

            // GetWorldCorners fills four entries: bottom-left, top-left, top-right, bottom-right.
            transform.GetWorldCorners(buffer);

            for (int i = 0; i < buffer.Length; i++) {
                buffer[i] = camera.WorldToViewportPoint(buffer[i]);
            }
        }

        float x = buffer[0].x;
        float y = buffer[0].y;

        // Height and width come from the bottom-left, top-left and top-right corners, which
        // matches an unrotated rectangle.
        float height = buffer[1].y - buffer[0].y;
        float width = buffer[2].x - buffer[0].x;

        return new Rect(x, y, width, height);
    }

    public static bool IsFullyVisible(this RectTransform transform, Camera camera, Vector3[] buffer) {

        return transform.IsInViewportRect(camera, Rect.MinMaxRect(0f, 0f, 1f, 1f), buffer);
    }

    public static bool IsInViewportRect(this RectTransform transform, Camera camera, Rect viewportRect, Vector3[] buffer) {

        var viewportRectInViewportSpace = transform.GetRectInViewportSpace(camera, buffer, true);

        // Each corner must lie inside the range, edges included; in the full viewport (0 to 1), a
        // corner at x = 1.05 gives false.
        foreach (var c in buffer) {

            if (c.x < viewportRect.xMin ||
              c.x > viewportRect.xMax ||
              c.y < viewportRect.yMin ||
              c.y > viewportRect.yMax) {
                return false;
            }
        }

        return true;
    }
}
