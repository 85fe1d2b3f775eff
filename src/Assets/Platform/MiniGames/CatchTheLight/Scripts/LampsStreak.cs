/*
 * Moves a lit marker along a row of lamps and decides whether a stop press hits the winning lamp.
 * Update advances a float position by speed times frame time and lights whichever lamp its floor
 * lands on. CatchTheLight freezes the row for a second, plays the hit effect on the current lamp
 * and reports whether that lamp is index 6. CatchTheLightGame calls Init and SetSpeed, then
 * StartRolling, and changes the speed after every press.
 */
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.WebApi.Core;
using System;
using UnityEngine;
using Zenject;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    [RequireComponent(typeof(AudioSource))]
    public class LampsStreak : MonoBehaviour
    {

        /// <summary>
        /// The pointers array needs at least seven lamps so that this index exists.
        /// </summary>
        private const int WIN_INDEX = 6;
        [SerializeField] private LampLight[] pointers;
        [SerializeField] private GameObject idleLight;
        [SerializeField] private AudioClip lightTickAudioClip;
        private float accummTime;
        /// <summary>
        /// This is the lamp lit last, or -1 before any lamp has been lit; Update compares it with
        /// CurrIntex to decide when to switch lamps.
        /// </summary>
        private int prevIndex = -1;
        /// <summary>
        /// This is a fractional position measured in lamps; StopRolling sets it to -1, and rolling
        /// always starts again from 0.
        /// </summary>
        private float currIntex = -1;
        private float speed = 1;
        /// <summary>
        /// This holds the lowest speed set since the last Init or StartRolling and feeds the
        /// speedKoef formula.
        /// </summary>
        private float minSpeed = float.MaxValue;
        private bool isRolling;
        private float speedKoef;

        private AudioSource audioSource;

        [Inject]
        private InGameSettingsModel inGameSettings;
        
        /// <summary>
        /// Flooring makes the lamp change only when the position passes a whole number; for
        /// example, 3.9 still lights lamp 3.
        /// </summary>
        private int CurrIntex
        {
            get
            {
                return Convert.ToInt32(Math.Floor(currIntex));
            }
        }

        void Start()
        {
            audioSource = GetComponent<AudioSource>();
        }

        /// <summary>
        /// StopRolling comes first so that any resume call queued by CatchTheLight is cancelled
        /// before the row is reset.
        /// </summary>
        public void Init()
        {
            StopRolling();
            foreach (LampLight pointer in pointers)
            {
                pointer.Activate(false, 0);
            }
            this.idleLightOnOff(true);
            // The starting speed is 20 lamps per second until CatchTheLightGame calls SetSpeed.
            speed = 20;
            minSpeed = float.MaxValue;
            isRolling = true;
            currIntex = 0;
            speedKoef = 0.5f;
        }

        private void idleLightOnOff(bool active)
        {
            if (active)
            {
                idleLight.SetActive(true);
                // The idle light pulses between normal scale and slightly larger while it is
                // shown; switching it off cancels that loop.
                LeanTween.scale (idleLight, new Vector3 (1.1f, 1.2f, 1.1f), 1f).setLoopPingPong ();
            }
            else
            {
                LeanTween.cancel (idleLight);
                idleLight.SetActive (false);
            }
        }

        /// <summary>
        /// Turning the idle light off also switches on the tick sound in Update.
        /// </summary>
        public void StartRolling()
        {
            idleLightOnOff(false);
            minSpeed = float.MaxValue;
            isRolling = true;
            currIntex = 0;
        }

        public void StopRolling()
        {
            // Cancelling tweens on this object removes the pending one-second resume, so rolling
            // stays stopped.
            LeanTween.cancel (gameObject);
            isRolling = false;
            currIntex = -1;
        }

        public void SetSpeed(float speed)
        {
            this.speed = speed;
            if (minSpeed > speed) minSpeed = speed;
            // The result lies between 0.5 and 1; for example, with minSpeed 2 and speed 4, 0.5 +
            // 0.5 * 2 / 4 gives 0.75.
            speedKoef = 0.5f + (0.5f * minSpeed) / this.speed;
            Debug.Log (("SetSpeed: " + speed + " speedKoef: " + speedKoef).ToColorYellow());
        }

        public bool CatchTheLight()
        {
            if (isRolling)
            {
                // Rolling is paused so that the hit lamp stays lit; a press during the pause
                // returns false.
                isRolling = false;
                pointers[CurrIntex].Hit();
                LeanTween.cancel(gameObject);
                // Tweens on this object are cancelled before the new resume is queued, so only one
                // delayed restart is ever pending.
                LeanTween.delayedCall(gameObject, 1f, () => isRolling = true);
                return CurrIntex == WIN_INDEX;
            }
            return false;
        }

        void Update()
        {
            if (isRolling)
            {
                // The position grows by speed lamps per second; for example, at speed 10 and 60
                // frames per second it moves about 0.17 per frame, a new lamp roughly every six
                // frames.
                currIntex += Time.deltaTime * speed;
                if (prevIndex != CurrIntex)
                {
                    if (prevIndex >= 0)
                        pointers[prevIndex].Activate(false, speedKoef);
                    // When the position runs past the last lamp it is reset to 0 and the fraction
                    // is dropped, so the next lamp lit is the first one.
                    if (CurrIntex >= pointers.Length)
                    {
                        currIntex = 0;
                    }
                    prevIndex = CurrIntex;
                    pointers[CurrIntex].Activate(true, speedKoef);
                
                    // The tick sound plays only while the idle light is hidden, which is the case
                    // when rolling was started through StartRolling rather than by Init alone.
                    if (!idleLight.activeSelf)//means it's not rendered real idle light when rolling
                    {
                        audioSource.PlayOneShot(lightTickAudioClip, inGameSettings.SoundVolume);
                    }
                }
            }
        }
    }

}
