// Stand-in for the WPM globe's Misc and Extensions (namespace WPM): shared constant values.
// Extensions only has to exist: NewGlobeCameraParams names it in a using alias.
using UnityEngine;

namespace WPM
{
    public static class Misc
    {
        public static readonly Vector3 Vector3zero = Vector3.zero;
        public static readonly Vector3 Vector3one = Vector3.one;
        public static readonly Quaternion QuaternionZero = Quaternion.identity;
    }

    public static class Extensions { }
}
