/*
 * Rect and GameObject helpers: the gap between two rectangles, and destroying an object after
 * renaming its whole hierarchy.
 */
using UnityEngine;

public static class RectExtensions {

    public static float Distance(this Rect a, Rect b) {
        bool isLeft = b.xMax < a.xMin;
        bool isRight = a.xMax < b.xMin;
        bool isTop = b.yMax < a.yMin;
        bool isBottom = a.yMax < b.yMin;

        // Diagonal separation measures corner to corner: for a = (0,0)-(1,1) and b = (4,5)-(5,6),
        // the distance from (1,1) to (4,5) is 5.
        if (isBottom && isLeft) {
            return Vector2.Distance(new Vector2(a.xMin, a.yMax), new Vector2(b.xMax, b.yMin));
        }

        if (isLeft && isTop) {
            return Vector2.Distance(new Vector2(a.xMin, a.yMin), new Vector2(b.xMax, b.yMax));
        }

        if (isTop && isRight) {
            return Vector2.Distance(new Vector2(a.xMax, a.yMin), new Vector2(b.xMin, b.yMax));
        }

        if (isRight && isBottom) {
            return Vector2.Distance(new Vector2(a.xMax, a.yMax), new Vector2(b.xMin, b.yMin));
        }

        // Separation along one axis gives the edge gap; overlapping rectangles give 0.
        if (isLeft) {
            return a.xMin - b.xMax;
        }
        if (isRight) {
            return b.xMin - a.xMax;
        }
        if (isTop) {
            return a.yMin - b.yMax;
        }
        if (isBottom) {
            return b.yMin- a.yMax;
        }
        return 0f;
    }
}

public static class GameObjectExtensions {
    public static void DestroyAndChangeName(this GameObject gameObject) {

        // Destroy takes effect at the end of the frame, so the renamed objects stay findable under
        // "DESTROYED" until then. GetComponentsInChildren skips inactive children here.
        gameObject.name = "DESTROYED";
        var allTransforms = gameObject.GetComponentsInChildren<Transform>();

        foreach (var t in allTransforms) {
            t.name = "DESTROYED";
        }

        GameObject.Destroy(gameObject);
    }
}
