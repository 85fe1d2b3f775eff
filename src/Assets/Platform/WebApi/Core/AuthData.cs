/*
 * Holds the client's auth state in static members. The guest token, refresh token and Facebook
 * user id persist in PlayerPrefs across runs. The access token lives only in memory and rebuilds
 * the JSON request headers each time it is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Platform.WebApi.Core
{
    public class AuthData
    {
        /// <summary>
        /// Writing this field directly does not rebuild AuthHeaders; only the AccessToken setter
        /// does.
        /// </summary>
        public static string _accessToken;

        public static string GuestToken
        {
            get => PlayerPrefs.GetString("GuestToken", null);
            set => PlayerPrefs.SetString("GuestToken", value);
        }

        public static long? FbUserId
        {
            get
            {
                string userId = PlayerPrefs.GetString("FbUserId", null);

                if (string.IsNullOrEmpty(userId)) return null;

                // A stored value that is not a valid long makes long.Parse throw.
                return long.Parse(userId);
            }
            set => PlayerPrefs.SetString("FbUserId", value == null ? null : value.ToString());
        }

        public static string AccessToken
        {
            get => _accessToken;
            set
            {
                _accessToken = value;

                AuthHeaders = new Dictionary<string, string>
                              {
                                  {"authorization", "Bearer " + _accessToken},
                                  {"Content-Type", "application/json"},
                                  {"Accept", "application/json"},
                              };
            }
        }

        /// <summary>
        /// Null until AccessToken is first set.
        /// </summary>
        public static Dictionary<string, string> AuthHeaders { get; private set; }

        public static string RefreshToken
        {
            get => PlayerPrefs.GetString("RefreshToken", null);
            set => PlayerPrefs.SetString("RefreshToken", value);
        }
    }
}
