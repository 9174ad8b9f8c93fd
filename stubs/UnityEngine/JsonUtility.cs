// Stand-in for UnityEngine.JsonUtility, handing on to Newtonsoft.Json with Unity's rules: public and [SerializeField] fields, no properties, [NonSerialized] skipped, [SerializeReference] keeps the concrete type, references to Unity objects written as instance ids and read from an asset key (a data/ asset or a host prefab).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            SerializationBinder = new DefaultSerializationBinder(),
            Converters = { new UnityObjectConverter() }
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return string.IsNullOrEmpty(json) ? Activator.CreateInstance(type, true) : JsonConvert.DeserializeObject(json, type, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsArray || (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)) ||
                    objectType.IsPrimitive || objectType == typeof(string) || objectType.IsEnum || typeof(Object).IsAssignableFrom(objectType))
                    return base.CreateContract(objectType);
                // Other collections from System namespaces, such as Dictionary or HashSet, keep
                // Newtonsoft's own contracts and are written out, whereas Unity's JsonUtility
                // leaves them unserialized.
                if (typeof(IEnumerable).IsAssignableFrom(objectType) && objectType.Namespace?.StartsWith("System") == true)
                    return base.CreateContract(objectType);
                var contract = CreateObjectContract(objectType);
                if (!objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(Cloner.IsSerialized));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                if (member.IsDefined(typeof(SerializeReference)))
                {
                    property.TypeNameHandling = TypeNameHandling.Auto;
                    property.ItemTypeNameHandling = TypeNameHandling.Auto;
                }
                return property;
            }
        }

        private sealed class UnityObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A string token is taken as an asset key and loaded through
                // Addressables.LoadReferenced, which Unity's JsonUtility never does; any other
                // token, including the instanceID object written above, is skipped and the
                // existing value kept.
                if (reader.TokenType == JsonToken.String) return AddressableAssets.Addressables.LoadReferenced((string)reader.Value, objectType);
                reader.Skip();
                return existingValue;
            }
        }
    }
}
