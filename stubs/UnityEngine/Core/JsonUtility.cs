// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON of the serialized fields of an object.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Writes and reads the fields the engine serializes (see SerialRules): nested [Serializable] types,
    /// arrays and List&lt;T&gt;, enums as numbers, null strings as "", engine objects as {"instanceID":n}.
    /// ISerializationCallbackReceiver is called before writing and after reading. Missing keys keep the
    /// field as it is.
    /// </summary>
    public static partial class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var options = new JsonWriterOptions
            {
                Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true
            };
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, options)) WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = SerialRules.New(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            // Malformed JSON makes the parser throw a JsonException here. Unity instead throws an
            // ArgumentException that reports a JSON parse error.
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            ReadObject(doc.RootElement, objectToOverwrite, 0);
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            if (depth <= 10)
                foreach (var fi in SerialRules.Fields(obj.GetType()))
                {
                    w.WritePropertyName(fi.Name);
                    WriteValue(w, fi.GetValue(obj), fi.FieldType, depth + 1);
                }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue(float.IsFinite((float)v) ? (float)v : 0f);
            else if (t == typeof(double)) w.WriteNumberValue(double.IsFinite((double)v) ? (double)v : 0d);
            else if (t == typeof(char)) w.WriteNumberValue((int)(char)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || SerialRules.IsList(t))
            {
                w.WriteStartArray();
                if (v != null)
                    foreach (var item in (IEnumerable)v) WriteValue(w, item, SerialRules.ElementType(t), depth + 1);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? SerialRules.New(t), depth);
        }

        private static void ReadObject(JsonElement e, object target, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object || depth > 10) return;
            foreach (var fi in SerialRules.Fields(target.GetType()))
            {
                if (!e.TryGetProperty(fi.Name, out var value))
                {
                    bool found = false;
                    foreach (UnityEngine.Serialization.FormerlySerializedAsAttribute old in fi.GetCustomAttributes(typeof(UnityEngine.Serialization.FormerlySerializedAsAttribute), false))
                        if (e.TryGetProperty(old.oldName, out value)) { found = true; break; }
                    if (!found) continue;
                }
                fi.SetValue(target, ReadValue(value, fi.FieldType, fi.GetValue(target), depth + 1));
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object ReadValue(JsonElement e, Type t, object existing, int depth)
        {
            try
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.String when t == typeof(string): return e.GetString();
                    case JsonValueKind.String when t == typeof(char): return e.GetString().Length > 0 ? e.GetString()[0] : '\0';
                    case JsonValueKind.True when t == typeof(bool): return true;
                    case JsonValueKind.False when t == typeof(bool): return false;
                    case JsonValueKind.Number when t.IsEnum: return Enum.ToObject(t, e.GetInt64());
                    case JsonValueKind.Number when t == typeof(float): return (float)e.GetDouble();
                    case JsonValueKind.Number when t == typeof(double): return e.GetDouble();
                    case JsonValueKind.Number when t == typeof(ulong): return e.GetUInt64();
                    case JsonValueKind.Number when t == typeof(char): return (char)e.GetInt32();
                    case JsonValueKind.Number when t.IsPrimitive && t != typeof(bool):
                        return Convert.ChangeType(e.TryGetInt64(out var l) ? l : (long)e.GetDouble(), t);
                    case JsonValueKind.Array when t.IsArray || SerialRules.IsList(t):
                        var et = SerialRules.ElementType(t);
                        var items = new System.Collections.Generic.List<object>();
                        foreach (var item in e.EnumerateArray()) items.Add(ReadValue(item, et, et.IsValueType ? SerialRules.New(et) : null, depth + 1));
                        if (t.IsArray)
                        {
                            var arr = Array.CreateInstance(et, items.Count);
                            for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                            return arr;
                        }
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (var item in items) list.Add(item);
                        return list;
                    case JsonValueKind.Object when !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && t != typeof(string):
                        var obj = existing ?? SerialRules.New(t);
                        ReadObject(e, obj, depth);
                        return obj;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException)
            {
            }
            return existing;
        }
    }
}
