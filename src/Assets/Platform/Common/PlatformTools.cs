using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Platform.Common
{
    public static class PlatformTools
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Finds the first scene object of type T, inactive ones included (prefabs and assets are skipped).
        /// </summary>
        public static T FindObject<T>() where T : Component
        {
            return FindObjects<T>().FirstOrDefault();
        }

        /// <summary>
        /// All scene objects of type T, inactive ones included (prefabs and assets are skipped).
        /// </summary>
        public static T[] FindObjects<T>() where T : Component
        {
            return Resources.FindObjectsOfTypeAll<T>().Where(o => o.gameObject.scene.IsValid()).ToArray();
        }

        /// <summary>
        /// Case-insensitive; numbers that name no member of T fail too.
        /// </summary>
        public static bool TryParseEnum<T>(string value, out T result) where T : struct
        {
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result);
        }

        /// <summary>
        /// Whole seconds since the Unix epoch; a local time is converted to UTC first.
        /// </summary>
        public static long TotalSeconds(this DateTime dateTime)
        {
            return (long) (dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// "#RRGGBB", "#RRGGBBAA" or a colour name; anything unreadable gives white.
        /// </summary>
        public static Color ParseHtmlColor(string html)
        {
            Color color;
            return ColorUtility.TryParseHtmlString(html, out color) ? color : Color.white;
        }
    }
}
