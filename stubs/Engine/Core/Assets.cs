// Stand-in for the Unity engine's asset types (UnityEngine): Sprite, Texture2D, Material, Shader,
// AudioClip, TextAsset, ScriptableObject. They hold their data; nothing is drawn or played.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Texture2D : Object
    {
        byte[] encoded;

        public int width { get; private set; }
        public int height { get; private set; }

        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from a PNG or JPEG header; the pixels are not decoded.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
            }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + len;
                }
            }
            else return false;
            encoded = data;
            return true;
        }

        public byte[] EncodeToPNG() => encoded ?? new byte[0];

        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        // A blank placeholder sprite measures 100 x 100.
        public Rect rect { get; private set; } = new Rect(0f, 0f, 100f, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name) => new Shader { name = name };
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }

        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float v) ? v : 0f;
    }

    public sealed class AudioClip : Object { }

    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] data) { this.data = data; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
    }

    public class ScriptableObject : Object { }
}
