// Stand-in for SRDebugger's SRF utilities: Json.Deserialize (JSON text into Dictionary<string, object> /
// List<object> / string / long / double / bool, parsed by Newtonsoft.Json), RemoveComponentIfExists<T>,
// and SRServiceManager, where the game registers its own services (e.g. its IBugReportService) for the
// debugger's panels to use.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SRF
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                return ToPlain(JsonConvert.DeserializeObject<JToken>(json, settings));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToPlain(JToken token)
        {
            if (token == null) return null;
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JTokenType.Array:
                    return token.Select(ToPlain).ToList();
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.String:
                    return token.Value<string>();
                default:
                    return null;
            }
        }
    }

    public static class SRFGameObjectExtensions
    {
        public static void RemoveComponentIfExists<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component != null) Object.Destroy(component);
        }
    }
}

namespace SRF.Service
{
    public static class SRServiceManager
    {
        private static readonly Dictionary<System.Type, object> services = new Dictionary<System.Type, object>();

        public static void RegisterService<T>(object service) where T : class
        {
            services[typeof(T)] = service;
        }

        public static T GetService<T>() where T : class
        {
            object service;
            return services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }
    }
}
