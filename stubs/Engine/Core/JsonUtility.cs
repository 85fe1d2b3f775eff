// Stand-in for the Unity engine's JsonUtility (UnityEngine): Unity's field rules (public or
// [SerializeField] fields, no properties, no object references) over Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Cloner.SerializedFields(objectType, false)
                    .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>
        /// Engine objects such as a GameObject are written out through their fields here, while
        /// Unity throws an ArgumentException for engine types other than MonoBehaviour and
        /// ScriptableObject.
        /// </summary>
        public static string ToJson(object obj) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, settings);

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }
}
