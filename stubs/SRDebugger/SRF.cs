// Stand-in for SRDebugger's SRF utilities: Json.Deserialize (JSON text into Dictionary<string, object> /
// List<object> / string / long / double / bool), RemoveComponentIfExists<T>,
// and SRServiceManager, where the game registers its own services (e.g. its IBugReportService) for the
// debugger's panels to use.
using System.Collections.Generic;
using UnityEngine;

namespace SRF
{
    public static class Json
    {
        // The same plain-object JSON reading as the Facebook SDK stand-in's MiniJSON.
        public static object Deserialize(string json) => Facebook.MiniJSON.Json.Deserialize(json);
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
