// Stand-in for the game server's player database and bookkeeping: guest and Facebook accounts,
// sessions, wallets, inventories, settings, levels, bonuses, matches, contests. Callers hold the
// lock on this object. Game rules that the client plays itself are not repeated here. The accounts
// (users, sessions and open matches) are kept in <data folder>/accounts.json: read at start, written when changed.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class ApiError : Exception
    {
        public readonly int Status;
        public ApiError(int status, string message) : base(message) { Status = status; }
    }

    public class InventoryEntry
    {
        public string ItemId { get; set; }
        public decimal Amount { get; set; }
        public JsonObject Data { get; set; }
    }

    public class User
    {
        public string Id, GuestToken, FbToken, Name, CountryCode, ActiveAvatarItemId;
        public Dictionary<string, decimal> Wallet = new();
        public List<InventoryEntry> Inventory = new();
        public JsonObject Custom;
        public List<JsonObject> Messages = new();
        public Dictionary<string, int> LocationRewardProgress = new();
        public Dictionary<string, DateTime> BonusReadyAt = new();
        public HashSet<string> Tickets = new();
        public long Xp;
        public int Level = 1, WinStreak, LongestWinStreak, TotalMatches, WinsCount;
        public decimal TotalWinnings;
        public TimeSpan TotalTimePlayed, FastestWin;
        public bool NotificationsAllowed = true;
    }

    public class MatchRecord
    {
        public string Id, UserId, LocationId, LayoutJson;
        public DateTime Started;
        public bool Finished;
    }

    public class Contest
    {
        public JsonObject Def;
        public Dictionary<string, long> Scores = new();
        public DateTime End;
    }

    public class GameState
    {
        public readonly GameData Data;
        readonly Dictionary<string, User> _users = new(), _byGuest = new(), _byFb = new(), _sessions = new();
        readonly Dictionary<string, MatchRecord> _matches = new();
        readonly List<Contest> _contests = new();
        readonly Random _rnd = new();
        readonly string _file;
        string _saved;

        record Accounts(List<User> Users, Dictionary<string, string> Sessions, List<MatchRecord> Matches);

        static readonly JsonSerializerOptions Json = new() { IncludeFields = true, WriteIndented = true };

        public GameState(GameData data, string dataDir)
        {
            Data = data;
            foreach (var def in data.Leaderboards)
                _contests.Add(NewContest(def.AsObject()));
            _file = Path.Combine(dataDir, "accounts.json");
            if (!File.Exists(_file))
                return;
            _saved = File.ReadAllText(_file);
            var accounts = JsonSerializer.Deserialize<Accounts>(_saved, Json);
            foreach (var u in accounts.Users)
            {
                _users[u.Id] = _byGuest[u.GuestToken] = u;
                if (u.FbToken != null)
                    _byFb[u.FbToken] = u;
            }
            foreach (var (token, id) in accounts.Sessions)
                _sessions[token] = _users[id];
            foreach (var m in accounts.Matches)
                _matches[m.Id] = m;
        }

        // Writes the accounts if they changed since last read or written.
        public void Save()
        {
            var json = JsonSerializer.Serialize(new Accounts(_users.Values.ToList(), _sessions.ToDictionary(s => s.Key, s => s.Value.Id),
                _matches.Values.Where(m => !m.Finished).ToList()), Json);
            if (json == _saved)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, json);
            _saved = json;
        }

        static string NewId() => Guid.NewGuid().ToString("N");

        static DateTime Now => DateTime.UtcNow;

        // ---------- accounts ----------

        public object Login(JsonNode body)
        {
            string fb = (string)body?["FbAccessToken"], guest = (string)body?["GuestToken"];
            User user = null;
            if (!string.IsNullOrEmpty(fb))
            {
                // The sign-in stand-in's token names its user ("fb.<id>.<nonce>"), as a token check
                // with Facebook would: each login's new token finds the same account.
                var parts = fb.Split('.');
                var fbId = parts.Length == 3 && parts[0] == "fb" ? parts[1] : fb;
                if (!_byFb.TryGetValue(fbId, out user))
                {
                    // A new Facebook token joins the guest account it came with, unless that one
                    // already belongs to another Facebook account.
                    if (guest != null && _byGuest.TryGetValue(guest, out var g) && g.FbToken == null)
                        user = g;
                    else
                        user = CreateUser(null);
                    user.FbToken = fbId;
                    // The name the sign-in stand-in gives this user (a real server reads it from Facebook).
                    user.Name = "Player " + fbId.Substring(Math.Max(0, fbId.Length - 4));
                    _byFb[fbId] = user;
                    foreach (var m in Data.NewUser["FacebookMessages"].AsArray())
                        user.Messages.Add(NewMessage(m.AsObject()));
                }
            }
            else if (string.IsNullOrEmpty(guest) || !_byGuest.TryGetValue(guest, out user))
                user = CreateUser(string.IsNullOrEmpty(guest) ? null : guest);

            var access = NewId();
            _sessions[access] = user;
            return new { AccessToken = access, GuestToken = user.GuestToken, UpdateFbToken = false };
        }

        public void EditUsers(Action<User> edit)
        {
            foreach (var user in _users.Values) edit(user);
        }

        User CreateUser(string guestToken)
        {
            var t = Data.NewUser;
            var user = new User
            {
                Id = NewId().Substring(0, 24),
                GuestToken = guestToken ?? NewId(),
                Name = "Guest " + (_users.Count + 1),
                CountryCode = (string)t["CountryCode"],
                ActiveAvatarItemId = (string)t["ActiveAvatarItemId"],
                Custom = t["Custom"].DeepClone().AsObject(),
            };
            foreach (var kv in t["Wallet"].AsObject())
                user.Wallet[kv.Key] = (decimal)kv.Value;
            foreach (var (id, amount) in GameData.Countables(t["Inventory"]))
                Grant(user, id, amount);
            foreach (var b in Data.Bonuses)
                user.BonusReadyAt[(string)b["BonusId"]] = Now;
            _users[user.Id] = user;
            _byGuest[user.GuestToken] = user;
            return user;
        }

        JsonObject NewMessage(JsonObject template)
        {
            var m = template.DeepClone().AsObject();
            m["Id"] = NewId();
            return m;
        }

        // A friend's picture is named at the address the request came to, which changes with the server's port.
        static List<JsonObject> Messages(User u, string baseUrl) => u.Messages.Select(m =>
        {
            var sent = m.DeepClone().AsObject();
            if (sent["Data"] is JsonObject data)
                data["avatar"] = baseUrl + "users/avatar/" + (string)data["user_id"];
            return sent;
        }).ToList();

        // The device leaves the Facebook account: its guest token now starts a new guest account.
        public void FacebookLogout(User user)
        {
            if (user.FbToken == null)
                return;
            _byGuest.Remove(user.GuestToken);
            user.GuestToken = NewId();
            _byGuest[user.GuestToken] = user;
        }

        public User Authorize(string header)
        {
            var token = header != null && header.StartsWith("Bearer ") ? header.Substring(7) : null;
            if (token == null || !_sessions.TryGetValue(token, out var user))
                throw new ApiError(401, "Not authorized");
            return user;
        }

        // ---------- wallet and inventory ----------

        bool IsCurrency(string itemId) => Data.NewUser["Wallet"].AsObject().ContainsKey(itemId);

        public void Grant(User user, string itemId, decimal amount, JsonObject data = null)
        {
            if (string.IsNullOrEmpty(itemId) || amount <= 0)
                return;
            if (IsCurrency(itemId))
                user.Wallet[itemId] = user.Wallet.GetValueOrDefault(itemId) + amount;
            else if (data == null && user.Inventory.FirstOrDefault(e => e.ItemId == itemId && e.Data == null) is { } entry)
                entry.Amount += amount;
            else
                user.Inventory.Add(new InventoryEntry { ItemId = itemId, Amount = amount, Data = data });
        }

        decimal Balance(User user, string itemId) => IsCurrency(itemId)
            ? user.Wallet.GetValueOrDefault(itemId)
            : user.Inventory.Where(e => e.ItemId == itemId).Sum(e => e.Amount);

        // Takes the whole price or nothing.
        bool Pay(User user, List<(string ItemId, decimal Amount)> price)
        {
            if (price.GroupBy(p => p.ItemId).Any(g => Balance(user, g.Key) < g.Sum(p => p.Amount)))
                return false;
            foreach (var (id, amount) in price)
            {
                if (IsCurrency(id))
                    user.Wallet[id] -= amount;
                else
                    TakeInventory(user, id, amount);
            }
            return true;
        }

        bool TakeInventory(User user, string itemId, decimal amount)
        {
            if (amount <= 0 || Balance(user, itemId) < amount)
                return false;
            foreach (var e in user.Inventory.Where(e => e.ItemId == itemId).ToList())
            {
                var take = Math.Min(e.Amount, amount);
                e.Amount -= take;
                amount -= take;
                if (e.Amount <= 0)
                    user.Inventory.Remove(e);
                if (amount <= 0)
                    break;
            }
            return true;
        }

        // ---------- profile and settings ----------

        int MaxLevel => Data.Levels.Max(l => (int)l["Level"]);

        long LevelXp(int level) =>
            (long)(Data.Levels.FirstOrDefault(l => (int)l["Level"] == Math.Min(level, MaxLevel)) ?? Data.Levels.Last())["Xp"];

        int LevelFor(long xp) => Data.Levels.Where(l => (long)l["Xp"] <= xp).Select(l => (int)l["Level"]).DefaultIfEmpty(1).Max();

        public object Profile(User u, string baseUrl) => new
        {
            UserId = u.Id,
            UserName = u.Name,
            FirstName = u.Name,
            u.CountryCode,
            u.Wallet,
            Progress = new
            {
                UserLevel = new
                {
                    u.Level,
                    u.Xp,
                    CurrentLevelXp = LevelXp(u.Level),
                    NextLevelXp = LevelXp(u.Level + 1),
                },
                u.Custom,
                Elo = new { u.TotalMatches, u.WinsCount },
            },
            u.Inventory,
            Messages = Messages(u, baseUrl),
            IsNotificationsAllowed = u.NotificationsAllowed,
            u.WinStreak,
            u.TotalWinnings,
            u.LongestWinStreak,
            u.TotalTimePlayed,
            u.FastestWin,
            u.ActiveAvatarItemId,
            u.LocationRewardProgress,
        };

        public void SetSettings(User user, JsonNode body)
        {
            foreach (var pair in body?.AsArray() ?? new JsonArray())
                user.Custom[(string)pair["Key"]] = pair["Value"]?.DeepClone();
        }

        public void HandleMessages(User user, JsonNode body)
        {
            var ids = body?.AsArray().Select(n => (string)n).ToHashSet() ?? new HashSet<string>();
            foreach (var m in user.Messages.Where(m => ids.Contains((string)m["Id"])).ToList())
            {
                foreach (var (id, amount) in GameData.Countables(m["Attachments"]))
                    Grant(user, id, amount);
                user.Messages.Remove(m);
            }
        }

        public object UseItem(User user, JsonNode body)
        {
            string itemId = (string)body?["ItemId"];
            var amount = (decimal?)body?["Amount"] ?? 0;
            if (!TakeInventory(user, itemId, amount))
                return new { Success = false };
            // Items that hold other items (contest prizes) pay them out when used.
            foreach (var (id, a) in GameData.Countables(Data.Item(itemId)?["Content"]))
                Grant(user, id, a * amount);
            return new { Success = true };
        }

        public void SetActiveAvatar(User user, JsonNode body)
        {
            var itemId = (string)body;
            if (Balance(user, itemId) <= 0)
                throw new ApiError(400, "Avatar not owned: " + itemId);
            user.ActiveAvatarItemId = itemId;
        }

        // ---------- bonuses ----------

        public List<object> Bonuses(User user) => Data.Bonuses.Select(b =>
        {
            var left = user.BonusReadyAt[(string)b["BonusId"]] - Now;
            return (object)new
            {
                BonusId = (string)b["BonusId"],
                StoreTypeId = (string)b["StoreTypeId"],
                BonusTypeClientId = (string)b["BonusTypeClientId"],
                Items = b["Items"],
                Timer = left > TimeSpan.Zero ? TimeSpan.FromSeconds(Math.Ceiling(left.TotalSeconds)) : TimeSpan.Zero,
                Cooldown = TimeSpan.Zero,
                Title = (string)b["Title"],
            };
        }).ToList();

        JsonObject Bonus(string id) => GameData.ById(Data.Bonuses, "BonusId", id) ?? throw new ApiError(404, "No bonus " + id);

        public List<object> CollectBonus(User user, string id)
        {
            var b = Bonus(id);
            if (Now >= user.BonusReadyAt[id])
            {
                foreach (var (itemId, amount) in GameData.Countables(b["Items"]))
                    Grant(user, itemId, amount);
                user.BonusReadyAt[id] = Now.AddSeconds((double)b["PeriodSeconds"]);
            }
            return Bonuses(user);
        }

        public List<object> ResetBonus(User user, string id)
        {
            Bonus(id);
            user.BonusReadyAt[id] = Now;
            return Bonuses(user);
        }

        // ---------- stores ----------

        public object Purchase(User user, JsonNode body, bool consume)
        {
            var product = Data.Product((string)body?["SkuId"]);
            if (product == null || (consume && (int)product["Currency"] != 2))
                return new { Success = false };
            // Coin-priced products are paid from the wallet; USD products are paid by the store.
            if ((int)product["Currency"] == 2 && !Pay(user, GameData.Countables(product["PriceItems"])))
                return new { Success = false };
            // A USD product is credited only with the store's receipt (the purchase verification on server).
            if ((int)product["Currency"] != 2 && string.IsNullOrEmpty((string)body["Receipt"]))
                return new { Success = false };
            if (!consume)
                foreach (var (id, amount) in GameData.Countables(product["Items"]))
                    Grant(user, id, amount);
            return new { Success = true };
        }

        // ---------- mini-games ----------

        public object GetTicket(User user)
        {
            var ticket = NewId();
            user.Tickets.Add(ticket);
            return new { Ticket = ticket };
        }

        public object ClaimPrize(User user, JsonNode body)
        {
            // A ticket pays once: an unknown or spent one claims nothing.
            if (!user.Tickets.Remove((string)body?["TicketId"] ?? ""))
                return new { Success = false };
            foreach (var (id, amount) in GameData.Countables(body?["Prize"]))
                Grant(user, id, amount);
            return new { Success = true };
        }

        // ---------- matches ----------

        public object StartMatch(User user, JsonNode body, string baseUrl, string layout = null)
        {
            var locationId = (string)body?["LocationId"];
            var location = Data.Location(locationId) ?? throw new ApiError(404, "No location " + locationId);
            if (!Pay(user, GameData.Countables(location["EntranceFee"])))
                throw new ApiError(400, "Not enough coins for the entrance fee");
            var bots = Data.Match["Bots"].AsArray();
            var bot = bots[_rnd.Next(bots.Count)];
            var rules = Data.Match["Rules"][locationId] ?? Data.Match["Rules"]["default"];
            var layouts = Data.Match["Layouts"].AsArray();
            var match = new MatchRecord
            {
                Id = NewId(),
                UserId = user.Id,
                LocationId = locationId,
                Started = Now,
                LayoutJson = layout ?? (layouts.Count > 0 ? layouts[_rnd.Next(layouts.Count)].ToJsonString() : null),
            };
            _matches[match.Id] = match;
            return new
            {
                MatchId = match.Id,
                AiRule = rules["AiRule"],
                Opponent = new
                {
                    Id = (string)bot["Id"],
                    Name = (string)bot["Name"],
                    AvatarUrl = baseUrl + "users/avatar/" + (string)bot["Id"],
                    Level = (int)bot["Level"],
                    ActiveAvatarItemId = (string)bot["ActiveAvatarItemId"],
                },
                BotStrength = (int)rules["BotStrength"],
                BotName = (string)bot["Name"],
                match.LayoutJson,
            };
        }

        MatchRecord OwnMatch(User user, JsonNode body)
        {
            var id = (string)body?["MatchId"];
            if (id == null || !_matches.TryGetValue(id, out var m) || m.UserId != user.Id)
                throw new ApiError(404, "No match " + id);
            return m;
        }

        public void SaveLayout(User user, JsonNode body) => OwnMatch(user, body).LayoutJson = (string)body["LayoutJson"];

        public object FinishMatch(User user, JsonNode body)
        {
            var match = OwnMatch(user, body);
            if (match.Finished)
                throw new ApiError(409, "Match already finished");
            match.Finished = true;
            var location = Data.Location(match.LocationId);
            var duration = Now - match.Started;
            user.TotalMatches++;
            user.TotalTimePlayed += duration;
            if ((string)body["WinnerId"] == user.Id)
            {
                user.WinsCount++;
                user.WinStreak++;
                user.LongestWinStreak = Math.Max(user.LongestWinStreak, user.WinStreak);
                if (user.FastestWin == TimeSpan.Zero || duration < user.FastestWin)
                    user.FastestWin = duration;
                var prize = GameData.Countables(location["WinPrize"]);
                foreach (var (id, amount) in prize)
                    Grant(user, id, amount);
                var coins = prize.Where(p => IsCurrency(p.ItemId)).Sum(p => p.Amount);
                user.TotalWinnings += coins;
                AddScore(user, match.LocationId, (long)coins);
                // Wins count towards the location's reward, given once when the count is reached.
                var needed = (int)location["RewardsWinningsCount"];
                var progress = Math.Min(needed, user.LocationRewardProgress.GetValueOrDefault(match.LocationId) + 1);
                user.LocationRewardProgress[match.LocationId] = progress;
                var rewards = GameData.Countables(location["Rewards"]);
                if (progress >= needed && rewards.Count > 0 && Balance(user, rewards[0].ItemId) <= 0)
                    foreach (var (id, amount) in rewards)
                        Grant(user, id, amount);
            }
            else
            {
                user.WinStreak = 0;
                // A loss takes a win back from the location's reward progress until the reward is reached.
                var progress = user.LocationRewardProgress.GetValueOrDefault(match.LocationId);
                if (progress > 0 && progress < (int)location["RewardsWinningsCount"])
                    user.LocationRewardProgress[match.LocationId] = progress - 1;
            }
            user.Xp += Math.Max(0, (long?)body["Xp"] ?? 0);
            var newLevel = LevelFor(user.Xp);
            var bonus = new List<object>();
            foreach (var level in Data.Levels.Where(l => (int)l["Level"] > user.Level && (int)l["Level"] <= newLevel))
                foreach (var (id, amount) in GameData.Countables(level["Bonus"]))
                {
                    Grant(user, id, amount);
                    bonus.Add(new { ItemId = id, Amount = amount });
                }
            user.Level = newLevel;
            return new { LevelUpBonus = bonus };
        }

        public void CollectSurpriseCard(User user, JsonNode body)
        {
            foreach (var (id, amount) in GameData.Countables(body?["Items"]))
                Grant(user, id, amount);
        }

        // ---------- contests ----------

        Contest NewContest(JsonObject def)
        {
            var c = new Contest { Def = def, End = Now.AddMinutes((double)def["ContestMinutes"]) };
            foreach (var bot in def["Bots"].AsArray())
                c.Scores[(string)bot["UserId"]] = (long)bot["Score"];
            return c;
        }

        public void EndContests()
        {
            foreach (var c in _contests)
                c.End = Now;
        }

        public void AddScore(string userId, string locationId, long score)
        {
            if (!_users.TryGetValue(userId ?? "", out var user))
                throw new ArgumentException("No user " + userId);
            AddScore(user, locationId, score);
        }

        void AddScore(User user, string locationId, long score)
        {
            foreach (var c in _contests.Where(c => (string)c.Def["LocationId"] is var l && (l == null || l == locationId)))
            {
                RollOver(c);
                c.Scores[user.Id] = c.Scores.GetValueOrDefault(user.Id) + score;
            }
        }

        string NameOf(Contest c, string userId) => _users.TryGetValue(userId, out var u)
            ? u.Name
            : (string)c.Def["Bots"].AsArray().FirstOrDefault(b => (string)b["UserId"] == userId)?["UserName"] ?? userId;

        List<(string UserId, long Score)> Ranking(Contest c, User viewer)
        {
            var scores = new Dictionary<string, long>(c.Scores);
            if (viewer != null)
                scores.TryAdd(viewer.Id, 0);
            return scores.OrderByDescending(kv => kv.Value).Select(kv => (kv.Key, kv.Value)).ToList();
        }

        // A finished contest pays its prizes to the players at the prize places and starts over.
        void RollOver(Contest c)
        {
            if (Now < c.End)
                return;
            var ranking = Ranking(c, null);
            foreach (var prize in c.Def["Prizes"].AsArray())
            {
                var place = (int)prize["Place"];
                if (place < 1 || place > ranking.Count || !_users.TryGetValue(ranking[place - 1].UserId, out var winner))
                    continue;
                var data = new JsonObject { ["place"] = place, ["image_id"] = (string)prize["ImageId"] };
                if ((string)c.Def["LocationId"] is { } loc)
                    data["locationId"] = loc;
                Grant(winner, (string)prize["ItemId"], (decimal)prize["Amount"], data);
            }
            var fresh = NewContest(c.Def);
            c.Scores = fresh.Scores;
            c.End = fresh.End;
        }

        public List<JsonObject> Leaderboards(User user, string locationId, string baseUrl)
        {
            var result = new List<JsonObject>();
            foreach (var c in _contests.Where(c => locationId == null || (string)c.Def["LocationId"] == locationId))
            {
                RollOver(c);
                var lb = c.Def.DeepClone().AsObject();
                lb.Remove("LocationId");
                lb.Remove("ContestMinutes");
                lb.Remove("Bots");
                lb["EndDate"] = c.End;
                var scores = Ranking(c, user).Select((s, i) => new JsonObject
                {
                    ["Position"] = i + 1,
                    ["Score"] = s.Score,
                    ["UserId"] = s.UserId,
                    ["UserName"] = NameOf(c, s.UserId),
                    ["UserAvatar"] = baseUrl + "users/avatar/" + s.UserId,
                }).ToList();
                lb["Scores"] = new JsonArray(scores.ToArray<JsonNode>());
                lb["UserScore"] = scores.First(s => (string)s["UserId"] == user.Id).DeepClone();
                result.Add(lb);
            }
            return result;
        }
    }
}
