// Stand-in for the Facebook SDK's FB class (Facebook.Unity): a local sign-in service. Init completes at once;
// login creates (or reuses) a local user and keeps the session in <persistentDataPath>/FacebookSession.json,
// so a later run starts logged in; LogOut ends it. Graph calls answer from the stand-in's own small data;
// requests and shares succeed and are recorded in Sent (for tests); app events are dropped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Facebook.Unity
{
    /// <summary>
    /// The session object outlives LogOut: only its token is cleared and saved, so a later Init
    /// restores no token while the next login reuses the same user id. Unlike the SDK, no dialog is
    /// shown and no result is ever cancelled.
    /// </summary>
    public static class FB
    {
        // The deferred app link GetAppLink answers with (tests may set it).
        public static string AppLink { get; set; } = Environment.GetEnvironmentVariable("FB_APP_LINK");

        // {0} is the user id.
        public static string PictureUrlFormat { get; set; } = "https://graph.facebook.com/{0}/picture?type=normal";

        public static readonly List<Dictionary<string, object>> Sent = new List<Dictionary<string, object>>();

        private static readonly (string Id, string Name)[] Friends =
        {
            ("100000000000101", "Anna Berg"),
            ("100000000000102", "Ben Carter"),
            ("100000000000103", "Clara Diaz"),
        };

        private static Session session;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            session = Session.Load();
            AccessToken.CurrentAccessToken = session?.Token == null ? null : session.ToAccessToken();
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        // Forgets the in-memory state (not the session file), for tests running one after another.
        public static void ResetStandIn()
        {
            IsInitialized = false;
            session = null;
            AccessToken.CurrentAccessToken = null;
            Sent.Clear();
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // public_profile is always granted, merged with whatever is asked for.
            session = session ?? Session.NewUser();
            // The token names its user (as a token check with Facebook would), so the game server stand-in can tell users apart.
            session.Token = "fb." + session.UserId + "." + Guid.NewGuid().ToString("N");
            session.Expiration = DateTime.UtcNow.AddDays(60);
            session.Permissions = new[] { "public_profile" }.Union(permissions ?? Enumerable.Empty<string>()).ToList();
            session.Save();
            AccessToken.CurrentAccessToken = session.ToAccessToken();
            callback?.Invoke(new Result(new { user_id = session.UserId, access_token = session.Token, granted_permissions = session.Permissions }));
        }

        public static void LogOut()
        {
            if (session == null) return;
            session.Token = null;
            session.Save();
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            if (!IsLoggedIn)
            {
                callback?.Invoke(new Result(null, "An active access token must be used to query information about the current user."));
                return;
            }
            object body;
            // Only the path before any '?' is matched, and only these three paths answer; any
            // other query gets an error result.
            switch (query.Split('?')[0].Trim('/'))
            {
                case "me":
                    body = new { id = session.UserId, first_name = session.FirstName, name = session.Name, email = session.Email };
                    break;
                case "me/permissions":
                    body = new { data = session.Permissions.Select(p => new { permission = p, status = "granted" }) };
                    break;
                case "me/invitable_friends":
                    body = new
                    {
                        data = Friends.Select(f => new
                        {
                            id = f.Id,
                            name = f.Name,
                            picture = new { data = new { is_silhouette = false, url = string.Format(PictureUrlFormat, f.Id) } }
                        }),
                        paging = new { cursors = new { before = "", after = "" } }
                    };
                    break;
                default:
                    callback?.Invoke(new Result(null, "Unsupported graph query: " + query));
                    return;
            }
            callback?.Invoke(new Result(body));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            // With no recipients given, the friend selector "picks" every friend.
            var recipients = (to ?? Friends.Select(f => f.Id)).ToList();
            var requestId = Guid.NewGuid().ToString("N");
            Record("appRequest", "message", message, "to", recipients, "data", data, "title", title, "request", requestId);
            callback?.Invoke(new Result(new { request = requestId, to = string.Join(",", recipients) }));
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "",
            string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Share("feedShare", link, linkName, callback);
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "",
            Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Share("shareLink", contentURL, contentTitle, callback);
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            var url = AppLink ?? string.Empty;
            callback?.Invoke(new Result(new { url, target_url = url }) { Url = url, TargetUrl = url });
        }

        public static void LogAppEvent(string logEvent)
        {
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Record("appInvite", "link", appLinkUrl?.ToString(), "image", previewImageUrl?.ToString());
                callback?.Invoke(new Result(new { didComplete = true }));
            }
        }

        private static void Share(string kind, Uri link, string title, FacebookDelegate<IShareResult> callback)
        {
            // Example: user 123 with two entries already in Sent gets "123_3"; app requests and
            // invites count too, since all share Sent.
            var postId = (session?.UserId ?? "0") + "_" + (Sent.Count + 1);
            Record(kind, "link", link?.ToString(), "title", title, "id", postId);
            callback?.Invoke(new Result(new { id = postId }) { PostId = postId });
        }

        private static void Record(string kind, params object[] pairs)
        {
            var entry = new Dictionary<string, object> { ["kind"] = kind };
            // Keys sit at even positions with their values right after them.
            for (var i = 0; i < pairs.Length; i += 2) entry[(string)pairs[i]] = pairs[i + 1];
            Sent.Add(entry);
        }

        private sealed class Session
        {
            public string UserId;
            public string FirstName;
            public string Name;
            public string Email;
            public string Token;
            public DateTime Expiration;
            public List<string> Permissions = new List<string>();

            private static string FilePath => Path.Combine(UnityEngine.Application.persistentDataPath, "FacebookSession.json");

            public static Session NewUser()
            {
                var id = Random.Shared.NextInt64(100000000000000, 999999999999999).ToString();
                // Example: id 123456789012345 gives the name "Player 2345".
                return new Session { UserId = id, FirstName = "Player", Name = "Player " + id.Substring(id.Length - 4), Email = "player" + id + "@example.com" };
            }

            public static Session Load() => File.Exists(FilePath) ? JsonConvert.DeserializeObject<Session>(File.ReadAllText(FilePath)) : null;

            public void Save()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this));
            }

            public AccessToken ToAccessToken() => new AccessToken(Token, UserId, Expiration, Permissions.ToList());
        }
    }
}
