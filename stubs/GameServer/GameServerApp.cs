// Stand-in for the game's web server (the HTTP API at WebApiConfig.ApiUrl and the IpUrl service):
// an ASP.NET Core app on 127.0.0.1 answering every endpoint the client calls, with switches that
// let tests make it failing or slow. It asks for an update when the client's version is
// below the ones in Data/application.json, and keeps its accounts and the reports it receives (reports.log)
// in the folder GAME_SERVER_DATA_DIR names (default: "accounts" beside its binaries).
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace GameServer
{
    public record ReceivedReport(string Path, byte[] Bytes)
    {
        public string Text => System.Text.Encoding.UTF8.GetString(Bytes);
    }

    public static class GameServerApp
    {
        static WebApplication _app;
        static GameState _state;
        static int _failNext;
        static readonly List<ReceivedReport> _reports = new();
        static string _reportsFile;

        /// <summary>Every request waits this long before it is answered.</summary>
        public static double DelaySeconds { get; set; }

        /// <summary>The next count requests are answered 500.</summary>
        public static void FailNextRequests(int count) => Interlocked.Exchange(ref _failNext, count);

        /// <summary>Bodies received by reporting/*, BugReport, launch tracking and users/updateDevice, in order.</summary>
        public static IReadOnlyList<ReceivedReport> Reports { get { lock (_reports) return _reports.ToList(); } }

        /// <summary>Ends every running contest: the next leaderboard call pays prizes and starts a new one.</summary>
        public static void EndContests() { lock (_state) _state.EndContests(); }

        /// <summary>Adds to a player's score in the running contests of a location (and the global ones), as a won match does.</summary>
        public static void AddScore(string userId, string locationId, long score) { lock (_state) _state.AddScore(userId, locationId, score); }
        /// <summary>Edits every account, as an operator would in the database (e.g. a level reached, a ring granted).</summary>
        public static void EditUsers(Action<User> edit) { lock (_state) _state.EditUsers(edit); }

        /// <summary>Edits the served data (locations, match rules...), as an operator would.</summary>
        public static void EditData(Action<GameData> edit) { lock (_state) edit(_state.Data); }

        /// <summary>The layout (StartDeskInfo JSON) the next match/startMatch answers, once.</summary>
        public static string NextLayout { get => _nextLayout; set => _nextLayout = value; }
        static string _nextLayout;

        /// <summary>Bodies of match/finishMatch calls, in order.</summary>
        public static IReadOnlyList<JsonNode> FinishedMatches { get { lock (_finished) return _finished.ToList(); } }
        static readonly List<JsonNode> _finished = new();

        public static void ResetControls()
        {
            NextLayout = null;
            DelaySeconds = 0;
            _failNext = 0;
        }

        /// <summary>Starts on 127.0.0.1 (port 0 picks a free one) with the accounts kept in the data folder; returns e.g. "http://127.0.0.1:5000/".</summary>
        public static async Task<string> StartAsync(int port = 0)
        {
            // Any server already running is stopped first, so calling this again starts fresh: the
            // accounts are reloaded from the data folder, the controls are reset, and the
            // in-memory lists of reports and finished matches are emptied.
            await StopAsync();
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // Embedded in the host or tests: leave Ctrl+C and SIGTERM to the process.
            builder.Services.AddSingleton<IHostLifetime, EmbeddedLifetime>();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            _state = new GameState(GameData.Load(), DataDir);
            _reportsFile = Path.Combine(DataDir, "reports.log");
            ResetControls();
            lock (_reports) _reports.Clear();
            lock (_finished) _finished.Clear();
            app.Use(ApplyControls);
            MapEndpoints(app);
            await app.StartAsync();
            _app = app;
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return address.TrimEnd('/') + "/";
        }

        public static string DataDir => Environment.GetEnvironmentVariable("GAME_SERVER_DATA_DIR") is { Length: > 0 } dir
            ? dir : Path.Combine(AppContext.BaseDirectory, "accounts");

        public static async Task StopAsync()
        {
            var app = _app;
            _app = null;
            if (app != null)
            {
                await app.StopAsync();
                await app.DisposeAsync();
            }
        }

        public static void Main(string[] args)
        {
            var port = 5000;
            var i = Array.IndexOf(args, "--urls");
            if (i >= 0 && i + 1 < args.Length)
                port = new Uri(args[i + 1].Split(';')[0]).Port;
            var url = StartAsync(port).GetAwaiter().GetResult();
            Console.WriteLine("Game server stand-in listening on " + url + ", accounts in " + DataDir + " (Ctrl+C to stop)");
            var stop = new ManualResetEventSlim();
            using var intr = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            stop.Wait();
            StopAsync().GetAwaiter().GetResult();
        }

        class EmbeddedLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken token) => Task.CompletedTask;
            public Task StopAsync(CancellationToken token) => Task.CompletedTask;
        }

        static async Task ApplyControls(HttpContext http, RequestDelegate next)
        {
            if (DelaySeconds > 0)
                await Task.Delay(TimeSpan.FromSeconds(DelaySeconds));
            int n;
            // This compare-and-swap loop lowers the count only while it is above zero and retries
            // if another request changed it in between. After FailNextRequests(2), the first
            // request reads 2, stores 1 and fails; the second reads 1, stores 0 and fails; the
            // third reads 0 and goes through.
            do n = _failNext; while (n > 0 && Interlocked.CompareExchange(ref _failNext, n - 1, n) != n);
            if (n > 0)
            {
                http.Response.StatusCode = 500;
                return;
            }
            // The client's version below the minimum: the update is mandatory; below the latest: optional.
            // The client's update check itself is always answered normally.
            Version latest, minimum;
            lock (_state) (latest, minimum) = (Served("Latest"), Served("Minimum"));
            // The version in the header is widened with Full, so a client sending 1.2 against
            // latest 1.3.0 and minimum 1.1.0 gets an optional update and its request is served. A
            // client sending 1.0 gets a mandatory update and is answered 426 before reaching any
            // endpoint.
            if (Version.TryParse(http.Request.Headers["Client-Version"], out var v) && Full(v) is var client && (client < latest || client < minimum)
                && !http.Request.Path.Value.EndsWith("CheckForUpdates", StringComparison.OrdinalIgnoreCase))
            {
                var mandatory = client < minimum;
                http.Response.Headers["Force-Update"] = mandatory ? "mandatory" : "optional";
                if (mandatory)
                {
                    http.Response.StatusCode = 426;
                    return;
                }
            }
            await next(http);
        }

        // 1.0 as 1.0.0.0, so that it equals 1.0.0.
        static Version Full(Version v) => new(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision));

        static Version Served(string name) => Full(Version.Parse((string)_state.Data.Application["Versions"][name]));

        record Call(HttpContext Http, User User, JsonNode Body, byte[] Bytes, string BaseUrl)
        {
            public string Route(string name) => (string)Http.Request.RouteValues[name];
        }

        // Maps an endpoint (any method). With auth, the bearer token must name a logged-in user.
        static void Api(WebApplication app, string pattern, Func<Call, object> handler, bool auth = true)
        {
            app.Map("/" + pattern, async (HttpContext http) =>
            {
                var ms = new MemoryStream();
                await http.Request.Body.CopyToAsync(ms);
                var bytes = ms.ToArray();
                JsonNode body = null;
                try { body = bytes.Length > 0 ? JsonNode.Parse(bytes) : null; } catch (Exception) { } // BugReport bodies are binary
                var baseUrl = $"{http.Request.Scheme}://{http.Request.Host}/";
                object result;
                try
                {
                    lock (_state)
                    {
                        // Authorization, the handler and Save all run under one lock on the state,
                        // so each request's change is saved before the next request runs. An
                        // ApiError thrown there becomes its status code and a {Message} body.
                        var user = auth ? _state.Authorize(http.Request.Headers.Authorization.ToString()) : null;
                        result = handler(new Call(http, user, body, bytes, baseUrl));
                        _state.Save();
                    }
                }
                catch (ApiError e)
                {
                    http.Response.StatusCode = e.Status;
                    result = new { e.Message };
                }
                switch (result)
                {
                    case null:
                        return;
                    case byte[] png:
                        http.Response.ContentType = "image/png";
                        await http.Response.Body.WriteAsync(png);
                        return;
                    case string text:
                        http.Response.ContentType = "text/plain";
                        await http.Response.WriteAsync(text);
                        return;
                    default:
                        http.Response.ContentType = "application/json";
                        await http.Response.WriteAsync(result is JsonNode node ? node.ToJsonString() : JsonSerializer.Serialize(result));
                        return;
                }
            });
        }

        static object Report(Call c)
        {
            var report = new ReceivedReport(c.Http.Request.Path.Value.TrimStart('/'), c.Bytes);
            lock (_reports)
            {
                _reports.Add(report);
                Directory.CreateDirectory(Path.GetDirectoryName(_reportsFile));
                File.AppendAllText(_reportsFile, report.Path + " " + report.Text + "\n");
            }
            return null;
        }

        static void MapEndpoints(WebApplication app)
        {
            var s = _state;
            var d = s.Data;

            Api(app, "ip", c => "127.0.0.1", auth: false);
            Api(app, "auth/login", c => s.Login(c.Body), auth: false);
            Api(app, "auth/FacebookLogout", c => { s.FacebookLogout(c.User); return null; });

            Api(app, "application/settings", c => d.Application["Settings"]);
            Api(app, "application/CheckForUpdates", c => d.Application["Update"], auth: false);
            Api(app, "settings/get", c => d.Features["game_settings"]);
            Api(app, "features/getAll", c => d.Features);
            Api(app, "locations/GetLocations", c => d.Locations);
            Api(app, "items/GetAll", c => d.Items);
            Api(app, "levels/getAll", c => d.Levels);
            Api(app, "images/GetImages/{device}", c => d.ImageIds().ToDictionary(id => id, id => c.BaseUrl + "images/png/" + id + ".png"), auth: false);
            Api(app, "images/png/{name}", c => GameData.BlankPng, auth: false);
            Api(app, "users/avatar/{id}", c => GameData.BlankPng, auth: false);

            Api(app, "bonuses/getAll", c => s.Bonuses(c.User));
            Api(app, "bonuses/collect/{id}", c => s.CollectBonus(c.User, c.Route("id")));
            Api(app, "bonuses/reset/{id}", c => s.ResetBonus(c.User, c.Route("id")));

            Api(app, "leaderboards/GetAll", c => s.Leaderboards(c.User, null, c.BaseUrl));
            Api(app, "leaderboards/GetByLocationId/{id}", c => s.Leaderboards(c.User, c.Route("id"), c.BaseUrl));

            Api(app, "stores/GetStores", c => d.Stores);
            Api(app, "stores/FulfillPurchase", c => s.Purchase(c.User, c.Body, consume: false));
            Api(app, "stores/BuyAndUse", c => s.Purchase(c.User, c.Body, consume: true));

            Api(app, "users/getprofile", c => s.Profile(c.User, c.BaseUrl));
            Api(app, "users/setSettingsMany", c => { s.SetSettings(c.User, c.Body); return null; });
            Api(app, "users/handleMessages", c => { s.HandleMessages(c.User, c.Body); return null; });
            Api(app, "users/setNotificationSettings/{enabled}", c => { c.User.NotificationsAllowed = bool.Parse(c.Route("enabled")); return null; });
            Api(app, "users/updateDevice", Report);
            Api(app, "users/useItem", c => s.UseItem(c.User, c.Body));
            Api(app, "userProfile/setActiveAvatar", c => { s.SetActiveAvatar(c.User, c.Body); return null; });

            // The exchange hands NextLayout to exactly one startMatch call and clears it in the
            // same step.
            Api(app, "match/startMatch", c => s.StartMatch(c.User, c.Body, c.BaseUrl, Interlocked.Exchange(ref _nextLayout, null)));
            Api(app, "match/saveLayout", c => { s.SaveLayout(c.User, c.Body); return null; });
            Api(app, "match/finishMatch", c => { lock (_finished) _finished.Add(c.Body?.DeepClone()); return s.FinishMatch(c.User, c.Body); });
            Api(app, "match/collectSurprizeCard", c => { s.CollectSurpriseCard(c.User, c.Body); return null; });

            Api(app, "bonusGame/settings", c => d.MiniGames["BonusGame"], auth: false);
            Api(app, "bonusGame/getTicket", c => s.GetTicket(c.User));
            Api(app, "bonusGame/claimPrize", c => s.ClaimPrize(c.User, c.Body));
            Api(app, "Minigames/GetCatchTheLightConfig", c => d.MiniGames["CatchTheLight"]);
            Api(app, "Minigames/GetPickAboxConfig", c => d.MiniGames["PickAbox"]);
            Api(app, "Minigames/GetSpinWheelConfig", c => d.MiniGames["SpinWheel"]);
            Api(app, "Minigames/GetSlotMachineConfig", c => d.MiniGames["SlotMachine"]);
            Api(app, "Minigames/GetDantesSpinWheelConfig", c => d.MiniGames["DantesSpinWheel"]);

            Api(app, "reporting/reportMany", Report, auth: false);
            Api(app, "reporting/crashreport", Report, auth: false);
            Api(app, "reporting/report", Report, auth: false);
            Api(app, "BugReport", Report, auth: false);
        }
    }
}
