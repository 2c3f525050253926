// Stand-in for Unity's JsonUtility (not Unity's code), for real: public and [SerializeField] fields of
// [Serializable] classes and structs and of UnityEngine.Object subclasses, lists and arrays, enums as
// numbers. A field that refers to a Unity object holds its Resources path, loaded with Resources.Load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(writer, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            object obj = Activator.CreateInstance(type, true);
            if (string.IsNullOrEmpty(json)) return obj;
            using JsonDocument doc = JsonDocument.Parse(json);
            // Unity's FromJson throws an ArgumentException when the top-level JSON value is not an
            // object. This stub returns the new instance with its fields unchanged, because
            // ReadObject skips any element that is not an object.
            return ReadObject(doc.RootElement, obj);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            using JsonDocument doc = JsonDocument.Parse(json);
            ReadObject(doc.RootElement, objectToOverwrite);
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj)
        {
            writer.WriteStartObject();
            foreach (FieldInfo f in Serialization.SerializedFields(obj.GetType()))
            {
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type)
        {
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
                return;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = value as Object;
                // Unity writes a field that refers to a Unity object as an object holding its
                // instance ID. This stub writes a string instead: the Resources path, or the
                // object's name when there is no path. Reading it back loads whatever sits at that
                // path.
                if (o) writer.WriteStringValue(o.resourcePath ?? o.name);
                else writer.WriteNullValue();
                return;
            }
            if (type.IsEnum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value));
                return;
            }
            switch (value)
            {
                case bool b:
                    writer.WriteBooleanValue(b);
                    return;
                case float f:
                    writer.WriteNumberValue(f);
                    return;
                case double d:
                    writer.WriteNumberValue(d);
                    return;
                case decimal m:
                    writer.WriteNumberValue(m);
                    return;
                case char c:
                    writer.WriteNumberValue(c);
                    return;
            }
            if (type.IsPrimitive)
            {
                writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                writer.WriteStartArray();
                if (value != null)
                    foreach (object item in (IList)value)
                        WriteValue(writer, item, element);
                writer.WriteEndArray();
                return;
            }
            WriteObject(writer, value ?? Activator.CreateInstance(type, true));
        }

        private static object ReadObject(JsonElement element, object target)
        {
            if (element.ValueKind != JsonValueKind.Object) return target;
            foreach (FieldInfo f in Serialization.SerializedFields(target.GetType()))
                if (element.TryGetProperty(f.Name, out JsonElement value))
                    f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target)));
            return target;
        }

        private static object ReadValue(JsonElement value, Type type, object existing)
        {
            if (type == typeof(string)) return value.ValueKind == JsonValueKind.String ? value.GetString() : existing;
            if (typeof(Object).IsAssignableFrom(type))
                return value.ValueKind == JsonValueKind.String ? Resources.Load(value.GetString(), type) : null;
            if (type.IsEnum) return Enum.ToObject(type, value.ValueKind == JsonValueKind.Number ? value.GetInt64() : 0L);
            if (type == typeof(bool)) return value.ValueKind == JsonValueKind.True;
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (value.ValueKind != JsonValueKind.Number) return existing;
                if (type == typeof(ulong)) return value.GetUInt64();
                object number = value.TryGetInt64(out long whole) ? whole : (object)value.GetDouble();
                return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                if (value.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in value.EnumerateArray())
                        list.Add(ReadValue(item, element, element.IsValueType ? Activator.CreateInstance(element) : null));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (value.ValueKind != JsonValueKind.Object) return existing;
            return ReadObject(value, existing ?? Activator.CreateInstance(type, true));
        }
    }
}
