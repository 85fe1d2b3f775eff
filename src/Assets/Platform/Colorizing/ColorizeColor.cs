/*
 * Defines a fixed set of named theme colors, each pairing an integer key with an HTML hex string,
 * and converts them implicitly to a Unity Color by parsing that string. The constructor is
 * private, so non-default values come only from the static fields. Both fields are serialized but
 * hidden, so Unity stores the chosen entry without exposing it in the Inspector.
 */
namespace Assets.Platform.Colorizing
{
    using System;
    using Platform.Common;
    using UnityEngine;

    [Serializable]
    public struct ColorizeColor
    {
        [SerializeField, HideInInspector]
        private string _value;
        [SerializeField, HideInInspector]
        private int _key;

        public static readonly ColorizeColor White = new ColorizeColor(1, "#FFFFFFFF");
        public static readonly ColorizeColor Lobby = new ColorizeColor(2, "#089bc6");
        public static readonly ColorizeColor FunkyFortune = new ColorizeColor(3, "#fb46e3");
        public static readonly ColorizeColor EnchantedFrost = new ColorizeColor(4, "#089bc6");
        public static readonly ColorizeColor Wonderland = new ColorizeColor(5, "#ce0f3c");
        public static readonly ColorizeColor WonderlandLight = new ColorizeColor(6, "#FB5E83");
        public static readonly ColorizeColor TreasureBay = new ColorizeColor(7, "#ff9b45");
        public static readonly ColorizeColor DantesGold = new ColorizeColor(8, "#7d5ce4");

        private ColorizeColor(int key, string value)
        {
            _key = key;
            _value = value;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ColorizeColor))
                return false;

            var colorizeColor = (ColorizeColor)obj;
            // Equals needs both the key and the hex string to match, while the == operator below
            // compares only the key.
            return _value == colorizeColor._value &&
                   _key == colorizeColor._key;
        }

        public override int GetHashCode()
        {
            var hashCode = -23738116;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + _value.GetHashCode();
            hashCode = hashCode * -1521134295 + _key.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Only the key decides here: Lobby and EnchantedFrost share the hex string "#089bc6" but
        /// have keys 2 and 4, so they compare unequal.
        /// </summary>
        public static bool operator ==(ColorizeColor a, ColorizeColor b) => a._key == b._key;

        public static bool operator !=(ColorizeColor a, ColorizeColor b) => !(a == b);

        /// <summary>
        /// The hex string is parsed on every conversion, and the result is not cached.
        /// </summary>
        public static implicit operator Color(ColorizeColor value) => PlatformTools.ParseHtmlColor(value._value);
    }
}
