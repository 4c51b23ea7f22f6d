// Stand-in for Unity's JsonUtility: public and [SerializeField] fields, [Serializable] nested types, arrays and List<T>, enums as numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                {
                    WriteObject(writer, obj, obj.GetType(), 0);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            object target = Activator.CreateInstance(type, true);
            Read(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            Read(json, objectToOverwrite);
        }

        private static void Read(string json, object target)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("JSON parse error: The document is empty.");
            }
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json, options))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        throw new ArgumentException("JSON must represent an object type.");
                    }
                    Populate(doc.RootElement, target, 0);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }

        private static List<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            var fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
                    {
                        fields.Add(f);
                    }
                }
            }
            return fields;
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            }
            if (IsList(t))
            {
                return IsElement(t.GetGenericArguments()[0]);
            }
            return IsElement(t);
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsElement(Type t)
        {
            return IsLeaf(t) || IsCustom(t);
        }

        private static bool IsLeaf(Type t)
        {
            return t == typeof(string) || t.IsEnum || (t.IsPrimitive && t != typeof(char) && t != typeof(IntPtr) && t != typeof(UIntPtr));
        }

        private static bool IsCustom(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsPrimitive && !t.IsEnum
                && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t);
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, Type type, int depth)
        {
            writer.WriteStartObject();
            if (depth <= MaxDepth)
            {
                foreach (FieldInfo f in Fields(type))
                {
                    writer.WritePropertyName(f.Name);
                    WriteValue(writer, f.GetValue(obj), f.FieldType, depth + 1);
                }
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                string text = type == typeof(float) ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
                writer.WriteRawValue(text, !double.IsFinite(d));
            }
            else if (type == typeof(ulong))
            {
                writer.WriteNumberValue((ulong)value);
            }
            else if (IsLeaf(type))
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsArray || IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                writer.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        WriteValue(writer, item, element, depth);
                    }
                }
                writer.WriteEndArray();
            }
            else
            {
                WriteObject(writer, value ?? Activator.CreateInstance(type, true), type, depth);
            }
        }

        private static void Populate(JsonElement json, object target, int depth)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (depth <= MaxDepth && json.TryGetProperty(f.Name, out JsonElement value))
                {
                    f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target), depth + 1));
                }
            }
        }

        private static object ReadValue(JsonElement json, Type type, object existing, int depth)
        {
            JsonValueKind kind = json.ValueKind;
            if (type == typeof(string))
            {
                return kind == JsonValueKind.String ? json.GetString() : existing;
            }
            if (type == typeof(bool))
            {
                return kind == JsonValueKind.True || kind == JsonValueKind.False ? json.GetBoolean() : existing;
            }
            if (IsLeaf(type))
            {
                if (kind != JsonValueKind.Number)
                {
                    return existing;
                }
                object number = json.TryGetInt64(out long l) ? l : json.GetDouble();
                return type.IsEnum ? Enum.ToObject(type, Convert.ToInt64(number, CultureInfo.InvariantCulture)) : Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || IsList(type))
            {
                if (kind != JsonValueKind.Array)
                {
                    return existing;
                }
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement item in json.EnumerateArray())
                {
                    items.Add(ReadValue(item, element, IsCustom(element) ? null : DefaultOf(element), depth));
                }
                IList result = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray)
                    {
                        result[i] = items[i];
                    }
                    else
                    {
                        result.Add(items[i]);
                    }
                }
                return result;
            }
            if (kind != JsonValueKind.Object)
            {
                return existing;
            }
            object target = existing ?? Activator.CreateInstance(type, true);
            Populate(json, target, depth);
            return target;
        }

        private static object DefaultOf(Type type)
        {
            return type == typeof(string) ? "" : type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
