// Stand-in for the game server's content database: the JSON files under Data/ (locations, items,
// levels, stores, features, bonuses, leaderboards, mini-games, match rules, new-user template),
// loaded once per start, plus the blank PNG served for every image.
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class GameData
    {
        public JsonArray Locations, Items, Levels, Stores, Bonuses, Leaderboards;
        public JsonObject Features, Application, MiniGames, Match, NewUser;

        public static GameData Load()
        {
            var dir = Path.Combine(Path.GetDirectoryName(typeof(GameData).Assembly.Location), "Data");
            JsonNode Read(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dir, name + ".json")));
            return new GameData
            {
                Locations = Read("locations").AsArray(),
                Items = Read("items").AsArray(),
                Levels = Read("levels").AsArray(),
                Stores = Read("stores").AsArray(),
                Bonuses = Read("bonuses").AsArray(),
                Leaderboards = Read("leaderboards").AsArray(),
                Features = Read("features").AsObject(),
                Application = Read("application").AsObject(),
                MiniGames = Read("minigames").AsObject(),
                Match = Read("match").AsObject(),
                NewUser = Read("newuser").AsObject(),
            };
        }

        public JsonObject Location(string id) => ById(Locations, "Id", id);

        public JsonObject Item(string id) => ById(Items, "Id", id);

        public JsonObject Product(string skuId) =>
            Stores.SelectMany(s => s["Products"].AsArray()).Select(p => p.AsObject()).FirstOrDefault(p => (string)p["SkuId"] == skuId);

        public static JsonObject ById(JsonArray list, string key, string id) =>
            list.Select(n => n.AsObject()).FirstOrDefault(n => (string)n[key] == id);

        public static List<(string ItemId, decimal Amount)> Countables(JsonNode list) =>
            list == null ? new() : list.AsArray().Select(n => ((string)n["ItemId"], (decimal)n["Amount"])).ToList();

        // Every image id the data names: any "...ImageId" or "big_icon" string value.
        public SortedSet<string> ImageIds()
        {
            var ids = new SortedSet<string>();
            void Walk(JsonNode node)
            {
                if (node is JsonObject o)
                    foreach (var kv in o)
                    {
                        if ((kv.Key.EndsWith("ImageId") || kv.Key == "big_icon") && kv.Value is JsonValue v && v.TryGetValue(out string s) && s != "")
                            ids.Add(s);
                        Walk(kv.Value);
                    }
                else if (node is JsonArray a)
                    foreach (var n in a) Walk(n);
            }
            foreach (var n in new JsonNode[] { Locations, Items, Stores, Bonuses, Leaderboards, Features, MiniGames })
                Walk(n);
            return ids;
        }

        // A 1x1 white RGBA PNG: signature, IHDR, zlib-compressed IDAT, IEND.
        public static readonly byte[] BlankPng = MakePng();

        static byte[] MakePng()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                ms.Write(BigEndian((uint)data.Length));
                ms.Write(body);
                ms.Write(BigEndian(Crc32(body)));
            }
            Chunk("IHDR", BigEndian(1).Concat(BigEndian(1)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                z.Write(new byte[] { 0, 255, 255, 255, 255 });
            Chunk("IDAT", raw.ToArray());
            Chunk("IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
