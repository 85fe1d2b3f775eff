// Stand-in for the Unity engine's asset types (UnityEngine): Sprite, Texture2D, Material, Shader,
// AudioClip, TextAsset, ScriptableObject. They hold their data; nothing is drawn or played.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Hashing;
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
            // The bytes are kept exactly as loaded, so EncodeToPNG later returns them unchanged,
            // JPEG bytes included, unlike Unity, which encodes the texture's pixels as a new PNG.
            encoded = data;
            return true;
        }

        // A texture made in code has nothing drawn on it: it encodes as a blank (transparent) PNG of its size.
        public byte[] EncodeToPNG() => encoded ?? BlankPng();

        byte[] BlankPng()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var header = new byte[13] { 0, 0, 0, 0, 0, 0, 0, 0, 8, 6, 0, 0, 0 }; // 8-bit RGBA
            Put(header, 0, width);
            Put(header, 4, height);
            Chunk(png, "IHDR", header);
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                zlib.Write(new byte[(width * 4 + 1) * height]);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            Put(length, 0, data.Length);
            png.Write(length);
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
            data.CopyTo(body, 4);
            png.Write(body);
            Put(length, 0, (int)Crc32.HashToUInt32(body));
            png.Write(length);
        }

        static void Put(byte[] d, int i, int v)
        {
            d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v;
        }

        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        // A blank placeholder sprite measures 100 x 100.
        public Rect rect { get; private set; } = new Rect(0f, 0f, 100f, 100f);

        /// <summary>
        /// The pivot argument is ignored in this stub, unlike Unity, which stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// Every name gives a new shader in this stub, unlike Unity, where Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        /// <summary>
        /// Always true in this stub, whereas Unity reports whether the shader can run on the
        /// current hardware.
        /// </summary>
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
