/*
 * Extension methods used across the game: RectTransform layout (capturing and restoring anchors,
 * placing by corner, resizing around the pivot), Vector, Rect and Color helpers, hex colour
 * conversion, list and dictionary shortcuts, and a synchronous coroutine runner. Every method is
 * stateless except Shuffle, which draws from one shared static Random. The corner-placement and
 * resizing methods all read the current rect and pivot, so they give correct results only after
 * layout has sized the rect.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using TMPro;

public static class Extensions
{

    /// <summary>
    /// One Random is shared by every Shuffle call, so shuffles made in quick succession don't
    /// repeat the same seed.
    /// </summary>
    private static System.Random random = new System.Random();

    /// <summary>
    /// Lookup table for one hex character per 4-bit nibble, shared by both ToHexString overloads.
    /// </summary>
    private static char[] hexDigits = {
     '0', '1', '2', '3', '4', '5', '6', '7',
     '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

    public static RectTransformSettings GetSettings(this RectTransform rectTransform)
    {
        return new RectTransformSettings(rectTransform.anchorMin, rectTransform.anchorMax, rectTransform.pivot, rectTransform.sizeDelta);
    }

    /// <summary>
    /// Restores exactly the four fields GetSettings captures, so the two together save and restore
    /// a layout; position and offsets are left untouched.
    /// </summary>
    public static void ApplySettings(this RectTransform rectTransform, RectTransformSettings settings)
    {
        rectTransform.anchorMin = settings.anchorMin;
        rectTransform.anchorMax = settings.anchorMax;
        rectTransform.pivot = settings.pivot;
        rectTransform.sizeDelta = settings.sizeDelta;
    }

    /// <summary>
    /// anchoredPosition is a struct property, so it has to be copied, changed and written back for
    /// the change to take effect.
    /// </summary>
    public static void SetPosY(this RectTransform rt, float y)
    {
        var pos = rt.anchoredPosition;
        pos.y = y;
        rt.anchoredPosition = pos;
    }

    public static Vector3 zeroy(this Vector3 v)
    {
        return new Vector3(v.x, 0, v.z);
    }

    public static Vector3 sety(this Vector3 v, float f)
    {
        return new Vector3(v.x, f, v.z);
    }

    public static void Round(this ref Vector3 v)
    {
        v.x = Mathf.Round(v.x);
        v.y = Mathf.Round(v.y);
        v.z = Mathf.Round(v.z);
    }

    public static void Clamp(this ref Vector3 v, Vector3 a, Vector3 b)
    {
        v.x = Mathf.Clamp(v.x, a.x, b.x);
        v.y = Mathf.Clamp(v.y, a.y, b.y);
        v.z = Mathf.Clamp(v.z, a.z, b.z);
    }
    /// <summary>
    /// Fisher–Yates shuffle in place: each pass swaps slot n with a random slot from 0..n, so every
    /// order is equally likely; lists of 0 or 1 elements are left as they are.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = random.Next(n + 1);

            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Returns a new list without the first element; an empty list makes GetRange throw.
    /// </summary>
    public static List<T> Tail<T>(this List<T> list)
    {
        return list.GetRange(1, list.Count - 1);
    }
    /// <summary>
    /// Clamps count to what remains after min, so a 5-element list with min 3 and count 10 returns
    /// elements 3 and 4 instead of throwing.
    /// </summary>
    public static List<T> GetRangeX<T>(this List<T> list, int min, int count)
    {
        return list.GetRange(min, Mathf.Min(count, list.Count - min));
    }

    public static void SetDefaultScale(this RectTransform trans)
    {
        trans.localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// With both anchors collapsed onto the pivot point, sizeDelta equals the rect's actual size
    /// and anchoredPosition is measured from that point.
    /// </summary>
    public static void SetPivotAndAnchors(this RectTransform trans, Vector2 aVec)
    {
        trans.pivot = aVec;
        trans.anchorMin = aVec;
        trans.anchorMax = aVec;
    }

    public static Vector2 SwapCoordinates(this Vector2 v)
    {
        return new Vector2(v.y, v.x);
    }

    public static Vector2 GetSize(this RectTransform trans)
    {
        return trans.rect.size;
    }

    public static Vector2 Abs(this Vector2 v)
    {
        return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
    }

    /// <summary>
    /// Overlap of two rects built from the larger of the mins and the smaller of the maxes; if they
    /// don't overlap, width or height comes out zero or negative.
    /// </summary>
    public static Rect Intersect(this Rect a, Rect b)
    {
        float xMin = Mathf.Max(a.x, b.x);
        float xMax = Mathf.Min(a.x + a.width, b.x + b.width);
        float yMin = Mathf.Max(a.y, b.y);
        float yMax = Mathf.Min(a.y + a.height, b.y + b.height);
        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }

    /// <summary>
    /// Inclusive test on every axis; a and b may be given in either order because they are first
    /// sorted into min and max per component.
    /// </summary>
    public static bool Between(this Vector3 v, Vector3 a, Vector3 b)
    {
        Vector3 min = Vector3.Min(a, b);
        Vector3 max = Vector3.Max(a, b);
        return v.x >= min.x && v.y >= min.y && v.z >= min.z && v.x <= max.x && v.y <= max.y && v.z <= max.z;
    }

    /// <summary>
    /// Casting to Vector3 sets z to 0 for v, a and b alike, so the z test always passes and only x
    /// and y decide.
    /// </summary>
    public static bool Between(this Vector2 v, Vector2 a, Vector2 b)
    {
        return ((Vector3)v).Between(a, b);
    }

    public static string ToStringPrecise(this Vector3 v)
    {
        return string.Format("[{0} {1} {2}]", v.x, v.y, v.z);
    }

    public static string ToStringPrecise(this Vector2 v)
    {
        return string.Format("[{0} {1}]", v.x, v.y);
    }

    /// <summary>
    /// Compares components with plain float equality and no tolerance, unlike Unity's Vector3 ==
    /// operator.
    /// </summary>
    public static bool ExactlyEquals(this Vector3 v, Vector3 u)
    {
        return u.x == v.x && u.y == v.y && u.z == v.z;
    }

    public static float GetWidth(this RectTransform trans)
    {
        return trans.rect.width;
    }

    public static float GetHeight(this RectTransform trans)
    {
        return trans.rect.height;
    }
    /// <summary>
    /// localPosition is where the pivot sits in the parent, so this places the pivot; z is kept.
    /// </summary>
    public static void SetPositionOfPivot(this RectTransform trans, Vector2 newPos)
    {
        trans.localPosition = new Vector3(newPos.x, newPos.y, trans.localPosition.z);
    }
    /// <summary>
    /// Moves the pivot so that the given point becomes the bottom-left corner: with pivot (0.5,
    /// 0.5), width 200 and newPos.x 10, localPosition.x becomes 110.
    /// </summary>
    public static void SetLeftBottomPosition(this RectTransform trans, Vector2 newPos)
    {
        trans.localPosition = new Vector3(newPos.x + trans.pivot.x * trans.rect.width, newPos.y + trans.pivot.y * trans.rect.height, trans.localPosition.z);
    }
    /// <summary>
    /// Same idea for the top edge: the pivot lies (1 - pivot.y) * height below the top, so that
    /// amount is subtracted from y.
    /// </summary>
    public static void SetLeftTopPosition(this RectTransform trans, Vector2 newPos)
    {
        trans.localPosition = new Vector3(newPos.x + trans.pivot.x * trans.rect.width, newPos.y - (1f - trans.pivot.y) * trans.rect.height, trans.localPosition.z);
    }
    /// <summary>
    /// The right-side variants subtract the width share to the right of the pivot, (1 - pivot.x) *
    /// width, instead of adding pivot.x * width.
    /// </summary>
    public static void SetRightBottomPosition(this RectTransform trans, Vector2 newPos)
    {
        trans.localPosition = new Vector3(newPos.x - (1f - trans.pivot.x) * trans.rect.width, newPos.y + trans.pivot.y * trans.rect.height, trans.localPosition.z);
    }
    public static void SetRightTopPosition(this RectTransform trans, Vector2 newPos)
    {
        trans.localPosition = new Vector3(newPos.x - (1f - trans.pivot.x) * trans.rect.width, newPos.y - (1f - trans.pivot.y) * trans.rect.height, trans.localPosition.z);
    }

    /// <summary>
    /// Resizes by spreading the size change over both offsets in proportion to the pivot, so the
    /// pivot stays fixed: growing width from 100 to 140 with pivot.x 0.5 moves offsetMin.x by -20
    /// and offsetMax.x by +20.
    /// </summary>
    public static void SetSize(this RectTransform trans, Vector2 newSize)
    {
        Vector2 oldSize = trans.rect.size;
        Vector2 deltaSize = newSize - oldSize;
        trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
        trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
    }
    /// <summary>
    /// SetWidth and SetHeight keep the other dimension at its current rect size and go through
    /// SetSize.
    /// </summary>
    public static void SetWidth(this RectTransform trans, float newSize)
    {
        trans.SetSize(new Vector2(newSize, trans.rect.size.y));
    }
    public static void SetHeight(this RectTransform trans, float newSize)
    {
        trans.SetSize(new Vector2(trans.rect.size.x, newSize));
    }

    /// <summary>
    /// Parses "RRGGBB" (alpha 1) or "RRGGBBAA" without a leading '#': "FF8000" gives r 1, g about
    /// 0.502, b 0. Characters that aren't hex digits make Convert throw.
    /// </summary>
    public static Color ToColor(this string rgbs)
    {
        if (rgbs.Length == 6)
        {
            int hexVal = Convert.ToInt32(rgbs, 16);
            int a = (hexVal & 0xFF0000) >> 16;
            int b = (hexVal & 0x00FF00) >> 8;
            int c = (hexVal & 0x0000FF);
            return new Color((float)a / 255f, (float)b / 255f, (float)c / 255f);
        }
        else if (rgbs.Length == 8)
        {
            // Eight hex digits with a first byte above 7F parse to a negative int; widening to
            // long only sign-extends bits above the 32 that the masks read, so each byte still
            // comes out right, e.g. "FF000080" gives r 1, a 128/255.
            long hexVal = Convert.ToInt32(rgbs, 16);
            long a = (hexVal & 0xFF000000) >> 24;
            long b = (hexVal & 0x00FF0000) >> 16;
            long c = (hexVal & 0x0000FF00) >> 8;
            long d = (hexVal & 0x000000FF);
            return new Color((float)a / 255, (float)b / 255, (float)c / 255, (float)d / 255);
        }
        // Any other length returns magenta instead of throwing.
        return Color.magenta;
    }

    /// <summary>
    /// Writes only r, g and b as six uppercase hex digits; alpha is dropped. Each channel is scaled
    /// to 0–255 and truncated, so r 1 becomes "FF".
    /// </summary>
    public static string ToHexString(this Color rgb)
    {
        byte[] bytes = new byte[3];
        bytes[0] = (byte)(rgb.r * 255);
        bytes[1] = (byte)(rgb.g * 255);
        bytes[2] = (byte)(rgb.b * 255);
        char[] c = new char[bytes.Length * 2];

        int b;
        for (int i = 0; i < bytes.Length; i++)
        {
            b = bytes[i];
            c[i * 2] = hexDigits[b >> 4];
            c[i * 2 + 1] = hexDigits[b & 0xF];
        }
        return new string(c);
    }

    /// <summary>
    /// Two-digit hex for an alpha value; the byte cast truncates, so 0.5 gives 127.5 → 127 → "7F".
    /// </summary>
    public static string ToHexString(this float alpha)
    {
        byte b = (byte)(alpha * 255);
        char[] c = new char[2];

        c[0] = hexDigits[b >> 4];
        c[1] = hexDigits[b & 0xF];

        return new string(c);
    }

    public static float Last(this float[] a)
    {
        return a[a.Length - 1];
    }

    /// <summary>
    /// On a missing key, logs the file, row and column given by the caller and returns default(V)
    /// instead of throwing, so parsing can go on past bad data.
    /// </summary>
    public static V GetValueOrError<K, V>(this Dictionary<K, V> dict, K key, string file, string id, string field)
    {
        V value;
        if (dict.TryGetValue(key, out value))
        {
            return value;
        }
        else
        {
            Debug.LogError("[File " + file + ", row " + id + ", col " + field + "] Invalid contents: " + key);
            return default(V);
        }
    }

    /// <summary>
    /// Uppercases and puts one space between characters: "ab" becomes "A B".
    /// </summary>
    public static string MakeWide(this string s)
    {
        var t = "";
        s = s.ToUpper();
        for (int i = 0; i < s.Length; i++)
        {
            if (i > 0) t += " ";
            t += s[i];
        }
        return t;
    }

    public static int Sum (this int[] c)
    {
        int s = 0;
        foreach (var i in c) s += i;
        return s;
    }

    /// <summary>
    /// Steps a fresh enumerator i + 1 times, so the cost is linear in i and the order is the
    /// dictionary's enumeration order.
    /// </summary>
    public static B ElementAt<A,B>(this Dictionary<A,B>.ValueCollection v, int i)
    {
        var e = v.GetEnumerator();
        for (int j = 0; j <= i; j++) e.MoveNext();
        return e.Current;
    }

    /// <summary>
    /// Returns a copy; Color is a struct, so the caller's value is unchanged and only the returned
    /// value has the new alpha or RGB.
    /// </summary>
    public static Color rgb(this Color x)
    {
        x.a = 1;
        return x;
    }

    public static Color setAlpha(this Color x, float alpha)
    {
        x.a = alpha;
        return x;
    }

    public static Color setRGB(this Color x, Color rgb)
    {
        x.r = rgb.r;
        x.g = rgb.g;
        x.b = rgb.b;
        return x;
    }

    /// <summary>
    /// Walks up the parent chain recursively; t itself doesn't count, and the walk stops with false
    /// at a root transform.
    /// </summary>
    public static bool HasParent(this Transform t, Transform p)
    {
        if (t.parent == p) return true;
        else if (t.parent == null) return false;
        else return HasParent(t.parent, p);
    }

    public static void SnapTo(this ScrollRect scrollRect, RectTransform target)
    {
        // Forces a layout rebuild first so the content and target positions read below are current
        // for this frame.
        Canvas.ForceUpdateCanvases();
        RectTransform content = scrollRect.content;
        // Shifts the content by the offset between the content's position and the target's, both
        // taken in the scroll rect's local space.
        content.anchoredPosition = (Vector2)scrollRect.transform.InverseTransformPoint(content.position) - (Vector2)scrollRect.transform.InverseTransformPoint(target.position);
    }

    // https://forum.unity.com/threads/how-to-assert-a-coroutine-has-no-yields.597978/
    // https://answers.unity.com/questions/70524/calling-unity-api-calls-outside-the-main-thread.html
    /// <summary>
    /// Runs a coroutine until MoveNext returns false for each nested coroutine. Returns true if MoveNext returned false, and false if maxYields was reached.<para/>
    /// This can be used to assert that a coroutine does not yield.<para/>
    /// Throws a NotSupportedException if the Coroutine calls StartCoroutine anywhere inside itself or one its sub-coroutines.<para/>
    /// The NotSupportedException is thrown only after all nested coroutines reach MoveNext = false if maxYields is not reached.
    /// </summary>
    public static bool RunCoroutineWithoutYields(this IEnumerator enumerator, int maxYields = 1000)
    {
        Stack<IEnumerator> nested = new Stack<IEnumerator>();
        nested.Push(enumerator);
        int yieldCount = 0;

        // Manual call stack: when an enumerator yields another IEnumerator, the parent is pushed
        // and the child is run; once the child finishes, the outer loop pops the parent and
        // resumes it.
        while (nested.Count > 0)
        {
            IEnumerator c = nested.Pop();
            while (c.MoveNext())
            {
                if (c.Current is IEnumerator)
                {
                    nested.Push(c);
                    c = (IEnumerator)c.Current;
                }
                else if (c.Current is Coroutine)
                {
                    throw new NotSupportedException("RunCoroutineWithoutYields can not be used with an IEnumerator that calls StartCoroutine inside itself.");
                }
                
                // Every MoveNext that returns true counts as a yield, including one that only
                // hands over a nested enumerator; with maxYields 1 the first such step returns
                // false.
                yieldCount++;
                if (yieldCount >= maxYields)
                {
                    return false; // Reached max yields without error.
                }
            }
        }

        return true;
    }

    /// <summary>
    /// True only when b lies wholly inside a, edges included.
    /// </summary>
    public static bool Contains(this Rect a, Rect b)
    {
        return a.xMin <= b.xMin && a.yMin <= b.yMin &&
            a.xMax >= b.xMax && a.yMax >= b.yMax;
    }

    /// <summary>
    /// Returns TMP's preferred height plus line spacing (base plus adjustment) plus paragraph
    /// spacing, the vertical room one paragraph takes before the next.
    /// </summary>
    public static float GetParagraphHeight(this TMP_Text textmp)
    {
        UnityEngine.TextCore.FaceInfo info = textmp.font.faceInfo;
        float scale = textmp.fontScale;
        float bearing = info.ascentLine * scale;
        float descent = info.descentLine * scale;
        float line = info.lineHeight * scale;
        float height = textmp.preferredHeight;
        float spacing = textmp.lineSpacing + textmp.lineSpacingAdjustment;
        float para = textmp.paragraphSpacing;

        return height + spacing + para;
    }
}
