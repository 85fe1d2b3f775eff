/*
 * Connects the settings model to the scene. When the model asks, it opens the popup and requests a
 * dimming layer. It passes volume changes on to the sound helper. It closes the popup with an
 * animation on the close button or Escape. Dependencies arrive through the injected Construct;
 * Start subscribes to the model's events and OnDestroy unsubscribes.
 */
using System;
using System.Linq.Expressions;
using Assets.Platform.Common;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi.Core;
using UnityEngine;
using Zenject;

namespace Assets.Platform.InGameSettings.Scripts.View {
    public class InGameSettingsHolder : MonoBehaviour {
        [SerializeField]
        private InGameSettingsPopup inGameSettingsPopup;

        public event Action<bool> OnNeedShowHideDimmLayer;

        private InGameSettingsModel inGameSettings;
        private Platform.SimpleSound.Scripts.SimpleSoundHelper simpleSoundHelper;

        #region MonoBehaviour

        /// <summary>
        /// Start reads inGameSettings without a check, so it relies on this injection having run
        /// first.
        /// </summary>
        [Inject]
        private void Construct(InGameSettingsModel inGameSettings, Platform.SimpleSound.Scripts.SimpleSoundHelper simpleSoundHelper) {
            this.inGameSettings = inGameSettings;
            this.simpleSoundHelper = simpleSoundHelper;
        }

        void OnDestroy() {
            // The null check covers an object destroyed before injection took place.
            if (inGameSettings != null) {
                inGameSettings.OnNeedShowInGameSettingsEvent -= Instance_OnNeedShowInGameSettingsEventHandler;
                inGameSettings.OnSoundVolumeChangedEvent -= OnSoundVolumeChanged;
            }
        }

        void Start() {
            inGameSettings.OnNeedShowInGameSettingsEvent += Instance_OnNeedShowInGameSettingsEventHandler;
            inGameSettings.OnSoundVolumeChangedEvent += OnSoundVolumeChanged;

            // The stored volume is applied to the helper at once, because no change event fires at
            // startup; the model's current value is the fallback.
            string propertyName = ExtHelpers.GetPropertyName(() => inGameSettings.SoundVolume);
            float volume = PlayerPrefs.GetFloat(propertyName, inGameSettings.SoundVolume);

            simpleSoundHelper.SetVolume(volume);
        }

        #endregion MonoBehaviour

        private void Instance_OnNeedShowInGameSettingsEventHandler(object sender, EventArgs e) {
            inGameSettingsPopup.gameObject.SetActive(true);
            if (OnNeedShowHideDimmLayer != null) {
                OnNeedShowHideDimmLayer.Invoke(true);
            }
        }

        private void OnSoundVolumeChanged(float volume) {
            simpleSoundHelper.SetVolume(volume);
        }
        #region CanvasEvents

        public void OnCloseInGameSettingsPopup() {
            this.simpleSoundHelper.PlayButtonTap(1.0f);
            // The dimming layer is released only after the close animation completes.
            inGameSettingsPopup.GetComponent<PopupGenericAnimation>().DisableWithAnimation(() => {
                if (OnNeedShowHideDimmLayer != null) {
                    OnNeedShowHideDimmLayer.Invoke(false);
                }
            }); 
        }

        void Update() {
            // Escape closes the popup only while it is visible in the hierarchy, and each close
            // plays the tap sound.
            if (this.inGameSettingsPopup.gameObject.activeInHierarchy) {
                if (Input.GetKeyDown(KeyCode.Escape)) {
                    this.OnCloseInGameSettingsPopup();
                }
            }
        }
        #endregion CanvasEvents
    }
}
