/*
 * Caches user profiles by id, each in its own reactive property, and tracks which id belongs to
 * the current user. InsertOrUpdateUser is the one path that updates both the per-user property and
 * CurrentUser, so setting the current id alone publishes nothing until that user's profile is
 * inserted.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.WebApi.Models;
using Assets.Platform.PlayerStats.Scripts;
using UniRx;

namespace Model
{
    public class UsersModel : ModelBase, IUsersModelReactive<SkUserProfile, SkCustomSettings>
    {
        #region Fields
        private string currUserId;
        private readonly Dictionary<string, ReactiveProperty<SkUserProfile>> users = new Dictionary<string, ReactiveProperty<SkUserProfile>>();
        private readonly Dictionary<string, string> avatars = new Dictionary<string, string>();
        private ReactiveProperty<SkUserProfile> currentUser = new ReactiveProperty<SkUserProfile>();
        #endregion

        #region Props
        public string CurrUserId => currUserId;
        public void SetCurrUserId(string value)
        {
            currUserId = value;
        }    

        public IReadOnlyReactiveProperty<SkUserProfile> CurrentUser => currentUser;
        #endregion

        #region Operations
        public void InsertOrUpdateUser(SkUserProfile userProfile)
        {
            // Existing entries keep their ReactiveProperty object and are force-notified, so
            // subscribers obtained from GetUserById see the new profile.
            if (users.ContainsKey(userProfile.UserId))
            {
                users[userProfile.UserId].SetValueAndForceNotify(userProfile);
            }
            else
            {
                users.Add(userProfile.UserId, new ReactiveProperty<SkUserProfile>(userProfile));
            }
            if (!string.IsNullOrEmpty(currUserId) && userProfile.UserId == currUserId)
            {
                currentUser.SetValueAndForceNotify(userProfile);
            }
        }

        public ReactiveProperty<SkUserProfile> GetUserById(string id)
        {
            // Null for a null or unknown id; no empty property is created.
            return id == null || !users.ContainsKey(id) ? null : users[id];
        }

        /// <summary>
        /// Upsert: a second call for the same uid replaces the stored avatar URL.
        /// </summary>
        public void SetUserIcon(string uid, string avatarUrl)
        {
            if (avatars.ContainsKey(uid))
            {
                avatars[uid] = avatarUrl;
            }
            else
            {
                avatars.Add(uid, avatarUrl);
            }
        }
        #endregion
    }
}
