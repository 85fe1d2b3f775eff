/*
 * Counts down a contest deadline and displays it through TextTools.SecondsToTime. SetTimer seeds
 * the count and shows it at once, and Update then refreshes the text every second, or every 30
 * seconds when more than 96 hours remain.
 */
using System;
using Assets.Platform.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.LeaderboardsBadge.Scripts
{
    public class TimerPanel : MonoBehaviour
    {
        #region Serialize Fields

        [SerializeField] Text label;
        [SerializeField] Text value;

        #endregion

        #region MonoBehaviours

        void Start()
        {

        }

        /// <summary>
        /// Stays 0 until SetTimer is called.
        /// </summary>
        float secondsLeft;
        float secondAccumulatedBeforeUpdate;

        void Update()
        {
            secondAccumulatedBeforeUpdate += Time.deltaTime;

            // Once the count goes below zero, the text stops changing.
            if (secondsLeft >= 0)
            {
                // Example: 360000 s gives 100 hours, so the text refreshes every 30 s.
                int hoursLeft = (int)secondsLeft / 3600;
                if (secondAccumulatedBeforeUpdate > (hoursLeft > 96 ? 30 : 1) ||
                    Math.Abs(secondsLeft) < 0.01f)
                {
                    value.text = TextTools.SecondsToTime(secondsLeft);
                    // Subtracts the real elapsed time, not a fixed step, so uneven frame timing
                    // does not drift the count.
                    secondsLeft -= secondAccumulatedBeforeUpdate;
                    secondAccumulatedBeforeUpdate = 0f;
                }
            }
        }

        #endregion

        public void SetTimer(int secondsLeft)
        {
            // Resetting the accumulator makes the next refresh come a full interval after seeding.
            secondAccumulatedBeforeUpdate = 0f;
            this.secondsLeft = secondsLeft;
            value.text = TextTools.SecondsToTime(this.secondsLeft);
        }
    }
}
