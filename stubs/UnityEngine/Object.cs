// Stand-in for Unity's Object (UnityEngine): names, instance ids, destroyed objects compare equal to null,
// Destroy at the end of the frame, Instantiate as a deep clone, FindObjectOfType over the live objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }

    public partial class Object
    {
        static int lastId;
        int instanceId = --lastId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        internal Object CloneShallow() { var o = (Object)MemberwiseClone(); o.instanceId = --lastId; return o; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) { if (!IsNull(obj)) UnityHost.pendingDestroys.Add(obj); }
        public static void DestroyImmediate(Object obj) => UnityHost.DestroyNow(obj);

        public static T Instantiate<T>(T original) where T : Object => (T)UnityHost.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)UnityHost.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)UnityHost.Clone(original, parent, worldPositionStays);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = UnityHost.LiveObjects().Where(o => type.IsInstanceOfType(o)
                && (o is not Component c || c.gameObject.activeInHierarchy)
                && (o is not GameObject g || g.activeInHierarchy)).ToList();
            var array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }
    }
}
