/*
 * Holds the in-game sound volume, saving each new value to PlayerPrefs and raising
 * OnSoundVolumeChangedEvent. It relays requests to open the settings popup through
 * OnNeedShowInGameSettingsEvent. It also fetches the user id from the platform user service once
 * and caches it.
 */
using System;
using System.Linq.Expressions;
using Assets.Platform;
using Assets.Platform.Common;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using UnityEngine;
using Zenject;

namespace Assets.Platform.InGameSettings.Scripts {
    public class InGameSettingsModel {
        private string userID;
        private float soundVolume;
        private Platform.WebApi.PlatformUserService platformUserService;

        /// <summary>
        /// 1.0 is the volume used when nothing is stored; assigning through the setter writes the
        /// loaded value back, while the change event still has no subscribers.
        /// </summary>
        private InGameSettingsModel(Platform.WebApi.PlatformUserService platformUserService) {
            soundVolume = 1.0f;
            this.platformUserService = platformUserService;  
            string propertyName = ExtHelpers.GetPropertyName(() => SoundVolume);
            this.SoundVolume = PlayerPrefs.GetFloat(propertyName, this.SoundVolume);
            Debug.Log("PlayerPrefs. Get " + propertyName + "= " + this.SoundVolume);
        }

        public void ShowInGameSettingsPopup() {
            if (this.OnNeedShowInGameSettingsEvent != null)
                OnNeedShowInGameSettingsEvent.Invoke(this, null);
        }

        /// <summary>
        /// Without a cached id this asks the service for the profile, and each call made before the
        /// reply starts its own request; with a cached id the callback runs at once.
        /// </summary>
        public void GetUserId(Action<string> callback) {
            if (string.IsNullOrEmpty(userID))
                platformUserService.GetProfile(delegate (UserProfile profile) {
                    userID = profile.UserId;
                    callback.Invoke(userID);
                });
            else
                callback.Invoke(userID);
        }

        public delegate void FloatValueChangedEventHandler(float val);
        public float SoundVolume {
            get {
                return soundVolume;
            }
            set {
                soundVolume = value;

                // The constructor and the settings holder derive their key in the same way, so all
                // of them use one PlayerPrefs entry.
                string propertyName = ExtHelpers.GetPropertyName(() => SoundVolume);
                PlayerPrefs.SetFloat(propertyName, SoundVolume);

                Debug.Log("PlayerPrefs. Set " + propertyName + " = " + SoundVolume);

                if (this.OnSoundVolumeChangedEvent != null)
                    this.OnSoundVolumeChangedEvent.Invoke(SoundVolume);
            }
        }

        public event FloatValueChangedEventHandler OnSoundVolumeChangedEvent;
        public event EventHandler OnNeedShowInGameSettingsEvent;
    }
}
