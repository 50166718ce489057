// Stand-in for Unity's serializer rules (UnityEngine), shared by Instantiate, JsonUtility and new objects:
// public or [SerializeField] fields (not [NonSerialized], static or readonly) of serializable types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerializedData
    {
        /// <summary>
        /// Nested serializable classes stop after this many levels, fewer than Unity's serializer,
        /// which goes ten levels deep.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Type[] core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(ScriptableObject), typeof(GameObject) };
        static readonly Dictionary<(Type, bool), FieldInfo[]> cache = new Dictionary<(Type, bool), FieldInfo[]>();

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
        internal static bool IsSerializableClass(Type t) =>
            (t.IsClass || t.IsValueType && !t.IsPrimitive && !t.IsEnum) && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
            && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        internal static bool IsSerializableType(Type t, bool element = false)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            var e = ElementType(t);
            if (e != null) return !element && (!t.IsArray || t.GetArrayRank() == 1) && IsSerializableType(e, true);
            return IsSerializableClass(t) || typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract;
        }

        // The fields Unity keeps, base classes first. With `all`, a stand-in type keeps all its fields but delegates
        // (Instantiate copies stand-in components whole, as Unity copies its own components).
        internal static FieldInfo[] Fields(Type type, bool all = false)
        {
            if (cache.TryGetValue((type, all), out var found)) return found;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            return cache[(type, all)] = chain.Where(t => !core.Contains(t))
                .SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => all && f.DeclaringType.Assembly == typeof(Object).Assembly
                    ? !typeof(Delegate).IsAssignableFrom(f.FieldType)
                    : !f.IsInitOnly && !f.Attributes.HasFlag(FieldAttributes.NotSerialized) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType))
                .ToArray();
        }

        internal static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        // What Unity's serializer leaves in a new object: no null strings, lists, arrays or serializable class fields.
        internal static void FillDefaults(object o, int depth = 0)
        {
            if (depth > MaxDepth) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsList(t) || t.IsClass && (IsSerializableClass(t) || typeof(UnityEventBase).IsAssignableFrom(t)) && depth < MaxDepth)
                {
                    var v = New(t);
                    if (!IsList(t) && t.IsClass) FillDefaults(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }

        static readonly object Skip = new object();

        // Copies the kept fields of src into dst; references to objects in `map` (a cloned hierarchy) point at the clones.
        internal static void Copy(object src, object dst, IDictionary<Object, Object> map, int depth = 0)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in Fields(src.GetType(), true))
            {
                var v = CloneValue(f.GetValue(src), map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object CloneValue(object v, IDictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case UnityEventBase e: return e.CloneFor(map);
                case Delegate _: return Skip;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (depth > MaxDepth) return Skip;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var x = CloneValue(a.GetValue(i), map, depth + 1); n.SetValue(x == Skip ? null : x, i); }
                return n;
            }
            if (IsList(t))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) { var x = CloneValue(item, map, depth + 1); n.Add(x == Skip ? null : x); }
                return n;
            }
            if (IsSerializableClass(t))
            {
                var n = New(t);
                Copy(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}
