/*
 * Binds the settings popup's controls. A sound slider from 0 to 100 maps to the model's 0 to 1
 * volume. A Facebook slider uses 1 for logged in. Version and user id are shown as text. OnEnable
 * refreshes every control each time the popup opens. Moving the Facebook slider starts a login or
 * logout and locks the slider. The service's login and logout events unlock it after three
 * seconds, and a failed login also moves it back to 0.
 */
using System;
using System.Collections.Generic;
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.WebApi.Core;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.InGameSettings.Scripts.View {
    public class InGameSettingsPopup : MonoBehaviour {
        [SerializeField]
        private Slider soundVolumeSlider;

        [SerializeField]
        private Slider fbSlider;

        [SerializeField]
        private Text versionText;

        [SerializeField]
        private Text userIdText;

        [Inject]
        private InGameSettingsModel inGameSettings;

        [Inject]
        private Platform.Facebook.Scripts.FaceBook faceBook;

        /// <summary>
        /// -1 means no press has been recorded; it differs from the values 0 and 1 that this class
        /// sets.
        /// </summary>
        private float fbSliderPreviousVal = -1;

        /// <summary>
        /// Holds the pending unlock call, which is cancelled before a new one is scheduled so that
        /// only the latest timer re-enables the slider.
        /// </summary>
        private int delayCallId;

        #region MonoBehaviour

        void Awake() {
            fbSlider.onValueChanged.AddListener(OnFBSliderChanged);
            soundVolumeSlider.onValueChanged.AddListener(OnSoundSliderChanged);
        }

        void OnDestroy() {
            fbSlider.onValueChanged.RemoveAllListeners();
            soundVolumeSlider.onValueChanged.RemoveAllListeners();
            faceBook.OnLoginSuccessEvent -= Instance_OnFaceBookLoginSuccessEventHandler;
            faceBook.OnLoginFailedEvent -= Instance_OnFaceBookLoginFailedEventHandler;
            faceBook.OnLogoutSuccessEvent -= Instance_OnLogoutSuccessEventHandler;
        }

        void Start() {
            faceBook.OnLoginSuccessEvent += Instance_OnFaceBookLoginSuccessEventHandler;
            faceBook.OnLoginFailedEvent += Instance_OnFaceBookLoginFailedEventHandler;
            faceBook.OnLogoutSuccessEvent += Instance_OnLogoutSuccessEventHandler;
        }

        void Update() {
        }

        /// <summary>
        /// Assigning fbSlider.value raises onValueChanged when the value changes; at 1 with a
        /// logged-in user, OnFBSliderChanged locks the slider, which the following line undoes.
        /// </summary>
        void OnEnable() {
            if (faceBook.IsLoggedIn)
                fbSlider.value = 1;
            else
                fbSlider.value = 0;
            fbSlider.interactable = true;
            // A stored volume of 0.35 shows as 35, and the slider callback maps it back.
            soundVolumeSlider.value = inGameSettings.SoundVolume * 100;
            versionText.text = "V" + Application.version;
            inGameSettings.GetUserId(delegate (string userId) {
                userIdText.text = "UserID: " + userId;
            });
        }

        #endregion MonoBehaviour

        private void Instance_OnFaceBookLoginFailedEventHandler() {
            // Moving to 0 calls OnFBSliderChanged, which does nothing because the user is not
            // logged in.
            fbSlider.value = 0;
            EnableSliderWithDelay();
        }

        private void Instance_OnFaceBookLoginSuccessEventHandler(AccessToken accessToken) {
            EnableSliderWithDelay();
        }

        private void Instance_OnLogoutSuccessEventHandler() {
            EnableSliderWithDelay();
        }

        private void EnableSliderWithDelay() {
            // The slider locks at once and is re-enabled three seconds after the latest event.
            fbSlider.interactable = false;
            DelayCall.Cancel(delayCallId);
            delayCallId = DelayCall.Invoke(
                () => {
                    fbSlider.interactable = true;
                }, timeInSec: 3.0f
            );
        }


        #region CanvasEvents

        public void OnFBSliderChanged(float value) {
            // Values within 0.01 of 1 count as on and request a login with three permissions; any
            // other value logs out a logged-in user.
            if (Math.Abs(value - 1) < 0.01) {
                fbSlider.interactable = false;
                if (!faceBook.IsLoggedIn) {
                    faceBook.Login(new List<FaceBookPermission> {
                            FaceBookPermission.public_profile,
                            FaceBookPermission.email,
                            FaceBookPermission.user_friends
                        }
                    );
                }
            } else if (faceBook.IsLoggedIn) {
                fbSlider.interactable = false;
                faceBook.LogOut();
            }
        }

        /// <summary>
        /// Together with OnFBSliderMouseUp, this turns a tap into a toggle: the value is recorded
        /// on press.
        /// </summary>
        public void OnFBSliderMouseDown() {
            if (fbSlider.interactable) {
                fbSliderPreviousVal = fbSlider.value;
            }
        }

        public void OnFBSliderMouseUp() {
            // If the value is unchanged on release, it jumps to the other end, e.g. 0 to 1, which
            // fires OnFBSliderChanged.
            if (fbSlider.interactable && fbSliderPreviousVal == fbSlider.value) {
                fbSlider.value = fbSlider.value > 0.5f ? 0 : 1;
                fbSliderPreviousVal = fbSlider.value;
            }
        }

        public void OnSoundSliderChanged(float value) {
            // Values below 1 mean silence; otherwise 50 becomes 0.5 and 0.4 becomes 0.
            if (value < 1) {
                inGameSettings.SoundVolume = 0;
            } else {
                inGameSettings.SoundVolume = value / 100f;
            }
        }

        #endregion CanvasEvents
    }
}
