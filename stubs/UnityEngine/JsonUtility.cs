// Stand-in for Unity's JsonUtility (UnityEngine): Unity's field rules (public and [SerializeField] fields, no
// properties; lists, arrays, nested [Serializable] classes; enums as ints) over System.Text.Json's JsonNode.
// A field holding a UnityEngine.Object is written as {"instanceID": n}; it is read from such an object, from a
// string (the Resources path of the asset) or, for a ScriptableObject, from an inline object.
using System;
using System.Collections;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : Write(obj, 0).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = SerializedData.New(type);
            // Malformed JSON throws System.Text.Json's JsonException here, where Unity's
            // JsonUtility throws ArgumentException.
            Read(JsonNode.Parse(json) as JsonObject, obj, 0);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            Read(JsonNode.Parse(json) as JsonObject, objectToOverwrite, 0);

        static JsonObject Write(object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var json = new JsonObject();
            foreach (var f in SerializedData.Fields(obj.GetType())) json[f.Name] = Value(f.GetValue(obj), f.FieldType, depth);
            return json;
        }

        static JsonNode Value(object v, Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) return new JsonObject { ["instanceID"] = v is Object o && o ? o.GetInstanceID() : 0 };
            if (t == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (t.IsEnum) return JsonValue.Create(System.Convert.ToInt64(v));
            if (t.IsPrimitive) return JsonSerializer.SerializeToNode(v, t);
            var e = SerializedData.ElementType(t);
            if (e != null)
            {
                var array = new JsonArray();
                if (v != null) foreach (var item in (IEnumerable)v) array.Add(Value(item, e, depth + 1));
                return array;
            }
            if (depth >= MaxDepth || typeof(UnityEventBase).IsAssignableFrom(t)) return new JsonObject();
            return Write(v ?? SerializedData.New(t), depth + 1);
        }

        static void Read(JsonObject json, object obj, int depth)
        {
            if (json == null) return;
            foreach (var f in SerializedData.Fields(obj.GetType()))
            {
                var names = f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false).Cast<FormerlySerializedAsAttribute>().Select(a => a.oldName).Prepend(f.Name);
                var name = names.FirstOrDefault(json.ContainsKey);
                if (name != null) f.SetValue(obj, Convert(json[name], f.FieldType, f.GetValue(obj), depth));
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object Convert(JsonNode node, Type t, object existing, int depth)
        {
            if (node == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            var kind = node.GetValueKind();
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (kind == JsonValueKind.String) { var path = node.GetValue<string>(); return path == "" ? null : Resources.Load(path, t); }
                if (node is JsonObject o)
                {
                    if (o.ContainsKey("instanceID")) { int id = o["instanceID"].GetValue<int>(); return UnityHost.LiveObjects().FirstOrDefault(x => x.GetInstanceID() == id && id != 0); }
                    if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.Create(t, so => Read(o, so, depth + 1));
                }
                return null;
            }
            if (t == typeof(string)) return kind == JsonValueKind.String ? node.GetValue<string>() : existing;
            if (t == typeof(bool)) return kind == JsonValueKind.True || kind != JsonValueKind.False && existing is true;
            if (t.IsEnum) return kind == JsonValueKind.Number ? Enum.ToObject(t, node.GetValue<long>()) : kind == JsonValueKind.String ? Enum.Parse(t, node.GetValue<string>(), true) : existing;
            if (t.IsPrimitive)
                return kind != JsonValueKind.Number ? existing
                    : t == typeof(float) || t == typeof(double) ? System.Convert.ChangeType(node.GetValue<double>(), t) : System.Convert.ChangeType(node.GetValue<decimal>(), t);
            var e = SerializedData.ElementType(t);
            if (e != null)
            {
                if (!(node is JsonArray a)) return existing;
                var items = a.Select(n => Convert(n, e, null, depth + 1)).ToArray();
                if (t.IsArray) { var array = Array.CreateInstance(e, items.Length); items.CopyTo(array, 0); return array; }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (!(node is JsonObject obj) || depth >= MaxDepth || typeof(UnityEventBase).IsAssignableFrom(t)) return existing;
            var target = existing ?? SerializedData.New(t);
            Read(obj, target, depth + 1);
            return target;
        }
    }
}
