/*
 * Plays UI sound effects, background music and a timed looping sound through three AudioSources on
 * one GameObject. The required AudioSource serves one-shot effects, and Awake adds two more for
 * music and looping. Effect and looping volumes come from the injected in-game settings unless the
 * caller passes a value below 1. Music keeps its source's own volume, which only SetVolume
 * changes.
 */
using UnityEngine;
using System;
using UniRx;
using Assets.Platform.InGameSettings.Scripts;
using Zenject;

namespace Assets.Platform.SimpleSound.Scripts
{
    [RequireComponent(typeof(AudioSource))]
    public class SimpleSoundHelper : MonoBehaviour
    {

        [SerializeField] AudioClip buttonTap;
        [SerializeField] AudioClip tableOpen;
        [SerializeField] AudioClip tableClose;
        [SerializeField] AudioClip collectCoinBonus;
        [SerializeField] AudioClip collectWelcomBonus;
        [SerializeField] AudioClip welcomePopupShow;

        protected AudioSource fxAudioSource;
        AudioSource musicAudioSource;
        AudioSource loopingAudioSource;

        [Inject]
        InGameSettingsModel inGameSettings;

        protected SimpleSoundHelper()
        {
        }

        /// <summary>
        /// PlayLoopingSound, StopCurrentLoopingSound and SetVolume use the sources added here, so
        /// they need Awake to have run.
        /// </summary>
        private void Awake()
        {
            fxAudioSource = GetComponent<AudioSource>();

            musicAudioSource = gameObject.AddComponent<AudioSource>();
            loopingAudioSource = gameObject.AddComponent<AudioSource>();
        }

        /// <summary>
        /// Read on each play, so a change in the settings applies to the next sound.
        /// </summary>
        private float defaultVolume
        {
            get
            {
                return inGameSettings.SoundVolume;
            }
        }

        private void Start()
        {
          
        }

        public void StopCurrentLoopingSound()
        {
            loopingAudioSource.Stop();
            loopingAudioSource.clip = null;

        }

        public void PlayLoopingSound(AudioClip audioClip, float timeToplay, float customVolume = 1f)
        {
            // The same clip is not restarted while it is set, so its stop timer is not restarted
            // either.
            if (loopingAudioSource.clip == audioClip)
            {
                return;
            }

            loopingAudioSource.clip = audioClip;
            loopingAudioSource.loop = true;
            // A customVolume of 1 or more means use the settings volume: 0.4 plays at 0.4, while 1
            // and 1.5 both play at SoundVolume. Every effect method applies the same rule.
            loopingAudioSource.volume = customVolume < 1 ? customVolume : defaultVolume;
            loopingAudioSource.Play();

            // Ends the loop after timeToplay seconds and clears the clip, so the same clip can be
            // started again later.
            Observable.Timer(System.TimeSpan.FromSeconds(timeToplay)).Subscribe(l => {
                loopingAudioSource.Stop();
                loopingAudioSource.clip = null;
            });            
        }

        public void PlayButtonTap(float customVolume = 1f)
        {
             fxAudioSource.PlayOneShot(buttonTap, customVolume < 1 ? customVolume : defaultVolume);
        }

        public void PlayTableOpen(float customVolume = 1f)
        {

            fxAudioSource.PlayOneShot(tableOpen, customVolume < 1 ? customVolume : defaultVolume);
        }

        public void PlayTableClose(float customVolume = 1f)
        {
            fxAudioSource.PlayOneShot(tableClose, customVolume < 1 ? customVolume : defaultVolume);
        }

        public void PlayCustomSound(AudioClip audioClip, float customVolume = 1f)
        {
            if (audioClip != null)
            {
                fxAudioSource.PlayOneShot(audioClip, customVolume < 1 ? customVolume : defaultVolume);
            }
            else
            {                
                Debug.LogWarning("sound didn't found");
            }
        }

        public void PlayCollectCoinsBonus(float customVolume = 1f)
        {
            PlayCustomSound(collectCoinBonus, customVolume);
        }

        public void PlayCollectWelcomBonus(float customVolume = 1f)
        {
            PlayCustomSound(collectWelcomBonus, customVolume);
        }

        public void PlayWelcomePopupShow(float customVolume = 1f)
        {
            PlayCustomSound(welcomePopupShow, customVolume);
        }

        public void PlayMusic(AudioClip audioClip, float customVolume = 1f)
        {
            
            // Returns early only when the same clip is already playing; a stopped clip, even the
            // same one, is restarted.
            if (musicAudioSource != null)
            {
                if (musicAudioSource.clip == audioClip && musicAudioSource.isPlaying)
                {
                    return;
                }

                musicAudioSource.clip = audioClip;
             
                musicAudioSource.Play();
                musicAudioSource.loop = true;
            }
        }

        public void StopMusic()
        {
            if (musicAudioSource != null)
            {
                musicAudioSource.Stop();
            }
        }

        /// <summary>
        /// Sets the base volume of all three sources; one-shot effects are further scaled by the
        /// volume passed to PlayOneShot.
        /// </summary>
        public void SetVolume(float volume)
        {
            fxAudioSource.volume = volume;
            musicAudioSource.volume = volume;
            loopingAudioSource.volume = volume;
        }

    }
}
