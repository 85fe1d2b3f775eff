/*
 * Client for the user endpoints, generic over the profile type and its custom settings type, with
 * every call going through the authenticated helpers of ServerWebApi. Most calls send at once.
 * SetSettings only pushes a key/value pair into a subject built on first use, which gathers pairs
 * for 500 ms and posts each non-empty group as one setSettingsMany request. The typed SetSettings
 * overload takes the key from a property expression on the settings type, and PlatformUserService
 * fixes both type arguments for the platform's own profile.
 */
namespace Assets.Platform.WebApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Assets.Platform.WebApi.Core;
    using Assets.Platform.WebApi.DTO;
    using Newtonsoft.Json;
    using UniRx;
    using UnityEngine;

    public abstract class UserService<TUser, TSet> : ServerWebApi
        where TUser : UserProfile<TSet>
        where TSet : new()
    {
        private Subject<KeyValuePair<string, object>> _setSettingsSubj;

        protected UserService() { }

        private Subject<KeyValuePair<string, object>> SetSettingsSubj
        {
            get
            {
                if (_setSettingsSubj == null)
                {
                    _setSettingsSubj = new Subject<KeyValuePair<string, object>>();
                    // Pairs set within the same 500 ms window go out together in call order. A key
                    // set twice is sent twice, and no result comes back to the caller.
                    _setSettingsSubj.Buffer(TimeSpan.FromMilliseconds(500)).Where(settings => settings.Any())
                    .Subscribe(settings =>
                    {
                        const string path = "users/setSettingsMany";
                        RequestAuth(path, settings);
                    });
                }
                return _setSettingsSubj;
            }
        }

        public void GetProfile(Action<TUser> callback)
        {
            const string path = "users/getprofile";

            RequestAuth<TUser>(path, callback);
        }
        
        public IObservable<TUser> GetProfileObservable()
        {
            const string path = "users/getprofile";
            return RequestAuthObservable<TUser>(path);
        }

        public IObservable<Unit> HandleMessages(string[] messages)
        {
            return RequestAuthObservable<string[]>("users/handleMessages", messages);
        }
        public IObservable<Unit> SetNotificationSettings(bool enabled)
        {
            // The flag becomes part of the path, so true gives users/setNotificationSettings/True.
            return RequestAuthObservable<Unit>("users/setNotificationSettings/" + enabled);
        }

        public void SetSettings(string key, object value)
        {
            SetSettingsSubj.OnNext(new KeyValuePair<string, object>(key, value));
        }

        public void UpdateDevice(DeviceInfo deviceInfo)
        {
            // A null device sends nothing.
            if (deviceInfo == null) return;
            Debug.Log($"[UserService] UpdateDevice BEGIN");
            Debug.Log($"[UserService] UpdateDevice DeviceType={deviceInfo.DeviceType} DeviceIdentifier={deviceInfo.DeviceIdentifier} DeviceModel={deviceInfo.DeviceModel} IPAddress={deviceInfo.IPAddress} DeviceToken={deviceInfo.DeviceToken.Token}");
            Debug.Log($"[UserService] UpdateDevice deviceInfo:{JsonConvert.SerializeObject(deviceInfo)}");
            const string path = "users/updateDevice";
            RequestAuth(path, deviceInfo);
        }

        public void UseItem(CountableItem item, Action<object> callback)
        {
            const string path = "users/useItem";
            RequestAuth(path, item, callback);
        }

        public void SetSettings<TProperty>(Expression<Func<TSet, TProperty>> propertyExpression, TProperty property)
        {
            // Lets callers name a setting through the settings type, so the key follows the
            // property's name.
            SetSettings(propertyExpression.GetPropertyName(), property);
        }
    }
    
    public class PlatformUserService: UserService<UserProfile, PlatUserCustomSettings> {}
}
