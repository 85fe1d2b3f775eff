/*
 * Binds a player stats view to the current-user stream of a reactive users model. ShowView shows
 * the view and subscribes to that stream. For each non-null user it pushes name, avatar, coins in
 * the configured currency, country flag and level into the view. HideView hides the view and ends
 * the subscription, and Dispose ends it too. That subscription is the only state these calls
 * share.
 */
using Assets.Platform.WebApi.DTO;
using System;
using UnityEngine;
using UniRx;

namespace Assets.Platform.PlayerStats.Scripts
{
    public class PlayerStatsWindowMediatorBase<TUserProfile, TUserProfileCustomSettings, TPlayerStatsWindowView> : IPlayerStatsWindowMediatorBase, IDisposable
        where TUserProfile : UserProfile<TUserProfileCustomSettings>
        where TUserProfileCustomSettings : new()
        where TPlayerStatsWindowView : PlayerStatsWindowBase
    {
        protected IUsersModelReactive<TUserProfile, TUserProfileCustomSettings> _userModelReactive;
        protected TPlayerStatsWindowView _view;
        protected string _currencyKey;

        private IDisposable _currentUserStreamListener;

        public PlayerStatsWindowMediatorBase(IUsersModelReactive<TUserProfile, TUserProfileCustomSettings> userModelReactive, TPlayerStatsWindowView view, string currencyKey)
        {
            _userModelReactive = userModelReactive;
            _view = view;
            _currencyKey = currencyKey;
        }

        public virtual void ShowView()
        {
            // An empty currency key is replaced by "coins" and stored, so the error is logged only
            // on the first show.
            if (string.IsNullOrEmpty(_currencyKey))
            {
                _currencyKey = "coins";
                Debug.LogError("[PlayerStatsWindowMediatorBase] _currencyKey isn't set! Will be used default value \"coins\" !!!! ");
            }

            _view.Show();


            // Each call to ShowView replaces the previous subscription; HideView and Dispose end it.
            if (_currentUserStreamListener != null)
            {
                _currentUserStreamListener.Dispose();
            }
            // Null users, such as before a profile has loaded, are filtered out so the view is
            // never filled from a missing profile.
            _currentUserStreamListener = _userModelReactive.CurrentUser
                                                   .Where(u => u != null)
                                                   .Subscribe(user =>
                                                   {
                                                       _view.SetPlayerName(user.UserName);
                                                       _view.SetPlayerFbIcon(user.UserPicUrl());
                                                       _view.SetCoinsAmount(user.GetCurrencyValue(_currencyKey));
                                                       // A missing country code falls back to "xx", and
                                                       // codes are lower-cased before the flag lookup.
                                                       _view.SetFlagByCountryCode(string.IsNullOrEmpty(user.CountryCode) ? "xx" : user.CountryCode.ToLower());
                                                       UserLevelModel userLevelModel = user.Progress.UserLevel;
                                                       _view.SetUserLevel(userLevelModel);                                                                                                              
                                                   });


        }

        public virtual void HideView()
        {
            _view.Hide();
            if (_currentUserStreamListener != null)
            {
                _currentUserStreamListener.Dispose();
                // Nulling the field marks that no subscription is live.
                _currentUserStreamListener = null;
            }
        }

        /// <summary>
        /// Dispose only ends the subscription; it neither hides the view nor clears the field.
        /// </summary>
        public virtual void Dispose()
        {
            if (_currentUserStreamListener != null)
            {
                _currentUserStreamListener.Dispose();
            }
        }
    }
}
