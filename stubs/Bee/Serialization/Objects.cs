// Stand-in for the build system's library (Bee.Serialization): a set of objects kept in one JSON
// file, one entry per type keyed by the type's full name. Enums are written by name, NPath as a
// string, and a type whose only instances are its own static readonly fields (a closed set) is
// read back as the field whose JSON matches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NiceIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Bee.Serialization
{
    public class ObjectsFromDisk
    {
        readonly JObject m_Objects;

        public ObjectsFromDisk(string path)
        {
            m_Objects = JObject.Parse(System.IO.File.ReadAllText(path));
        }

        public bool TryGet<T>(out T value)
        {
            if (m_Objects.TryGetValue(typeof(T).FullName, out var token))
            {
                value = token.ToObject<T>(BeeJson.Serializer);
                return true;
            }
            value = default;
            return false;
        }

        public T Get<T>()
        {
            if (!TryGet(out T value))
                throw new KeyNotFoundException($"No '{typeof(T).FullName}' entry in the build program data");
            return value;
        }
    }

    public class ObjectsToDisk
    {
        readonly JObject m_Objects = new JObject();

        public void Add(object value) => m_Objects[value.GetType().FullName] = JToken.FromObject(value, BeeJson.Serializer);

        public void Write(string path) => new NPath(path).WriteAllText(m_Objects.ToString(Formatting.Indented));
    }

    /// <summary>The JSON settings shared by the data files and the action data.</summary>
    public static class BeeJson
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter(), new NPathConverter(), new ClosedSetConverter() },
            Formatting = Formatting.Indented,
        };

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);
        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        class NPathConverter : JsonConverter<NPath>
        {
            public override void WriteJson(JsonWriter writer, NPath value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());
            public override NPath ReadJson(JsonReader reader, Type objectType, NPath existingValue, bool hasExistingValue, JsonSerializer serializer) =>
                reader.Value == null ? null : new NPath((string)reader.Value);
        }

        class ClosedSetConverter : JsonConverter
        {
            static FieldInfo[] Members(Type type) =>
                type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsInitOnly && f.FieldType == type).ToArray();

            public override bool CanConvert(Type objectType) =>
                objectType.IsClass && objectType.GetConstructors().Length == 0 && Members(objectType).Length > 0;

            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.Null)
                    return null;
                foreach (var field in Members(objectType))
                {
                    var member = field.GetValue(null);
                    if (JToken.DeepEquals(JToken.FromObject(member), token))
                        return member;
                }
                throw new JsonSerializationException($"'{token.ToString(Formatting.None)}' is none of the values of {objectType}");
            }
        }
    }
}
