// Stands in for the game's LitJson fork (LitJson.JsonMapper); System.Text.Json does the work.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace LitJson
{
    /// <summary>Members marked with it are left out of JSON, both ways.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnore : Attribute
    {
    }

    /// <summary>
    /// Public fields and properties, names as written (case-sensitive), enums as numbers, unknown
    /// keys skipped. Unity structs (Vector3, Color, Color32, …) are written as their public fields.
    /// </summary>
    public static class JsonMapper
    {
        private static readonly JsonSerializerOptions s_Options = Create(false);
        private static readonly JsonSerializerOptions s_Pretty = Create(true);

        private static JsonSerializerOptions Create(bool pretty)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = pretty,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SkipIgnored } },
            };
            options.Converters.Add(new UnityStructConverter());
            return options;
        }

        private static void SkipIgnored(JsonTypeInfo info)
        {
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (info.Properties[i].AttributeProvider?.IsDefined(typeof(JsonIgnore), true) == true)
                {
                    info.Properties.RemoveAt(i);
                }
            }
        }

        public static JsonData ToObject(string json)
        {
            return new JsonData(JsonNode.Parse(json));
        }

        public static T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, s_Options);
        }

        /// <summary>The flag of the fork's two-argument form changes nothing here.</summary>
        public static T ToObject<T>(string json, bool flag)
        {
            return ToObject<T>(json);
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool pretty)
        {
            return JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), pretty ? s_Pretty : s_Options);
        }

        /// <summary>Unity value types: only their public instance fields, so x/y/z, r/g/b/a.</summary>
        private sealed class UnityStructConverter : JsonConverterFactory
        {
            public override bool CanConvert(Type type)
            {
                return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace == "UnityEngine";
            }

            public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options)
            {
                return (JsonConverter)Activator.CreateInstance(typeof(FieldsConverter<>).MakeGenericType(type));
            }
        }

        private sealed class FieldsConverter<T> : JsonConverter<T>
        {
            private static readonly FieldInfo[] s_Fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);

            public override T Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
            {
                object value = default(T);
                JsonObject obj = JsonNode.Parse(ref reader).AsObject();
                foreach (FieldInfo field in s_Fields)
                {
                    if (obj.TryGetPropertyValue(field.Name, out JsonNode node) && node != null)
                    {
                        field.SetValue(value, node.Deserialize(field.FieldType, options));
                    }
                }
                return (T)value;
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                foreach (FieldInfo field in s_Fields)
                {
                    writer.WritePropertyName(field.Name);
                    JsonSerializer.Serialize(writer, field.GetValue(value), field.FieldType, options);
                }
                writer.WriteEndObject();
            }
        }
    }
}
