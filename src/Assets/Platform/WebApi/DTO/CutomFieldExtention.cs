/*
 * Typed reads from a CustomFields dictionary. A missing key gives default(T) or the supplied
 * fallback, while a value of another type throws InvalidCastException from the direct cast.
 */
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO
{
    public static class CutomFieldExtention
    {
        public static T GetValue<T>(this Dictionary<string, object> source, string key)
        {
            object val;
            return source.TryGetValue(key, out val) ? (T)val : default(T);
        }

        public static T GetValue<T>(this Dictionary<string, object> source, string key, T defailt)
        {
            object val;
            return source.TryGetValue(key, out val) ? (T)val : defailt;
        }
    }
}
