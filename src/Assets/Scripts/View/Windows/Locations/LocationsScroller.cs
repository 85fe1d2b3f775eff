/*
 * Adds card-flip animations to the location scroller for the icon at currentIndex, found by
 * indexing the content's child list. Select turns the icon from 0 to 90 degrees about Y so it ends
 * edge-on, then resets its rotation. Deselect starts edge-on at 90 and turns back to 0. In both
 * cases the icon ignores clicks until the tween completes and the callback runs.
 */
using System;
using System.Linq;
using Assets.Platform.Common;
using Assets.Scripts.Helpers;
using Assets.Scripts.Models.Lobby;
using UnityEngine;

namespace Assets.Scripts.View.Windows.Locations
{
    [ExecuteInEditMode]
    public class LocationsScroller : SimpleScroller<LocationsIcon, LocationItemInfo>
    {
        /// <summary>
        /// Shared flip duration in seconds; MatchingWindow times its own select and refuse tweens
        /// with it.
        /// </summary>
        public static float LOCATION_VFX_TRANSITION_TIME = 0.5f;

        public void PlaySelectLocationAnimation(Action callBack)
        {
            var transforms = Scroller.content.GetChildren().ToList();
            var currLocationRectTransform = transforms[currentIndex].gameObject.GetComponent<RectTransform>();
            currLocationRectTransform.localEulerAngles = new Vector3(0f, 0f, 0f);

            var locationsIcon = transforms[currentIndex].GetComponent<LocationsIcon>();
            locationsIcon.SetIsInteractable(false);

            LeanTween.rotateAroundLocal(currLocationRectTransform, Vector3.up, 90f, LOCATION_VFX_TRANSITION_TIME)
                .setEase(LeanTweenType.easeInBack).setOnComplete(() =>
                {
                    locationsIcon.SetIsInteractable(true);
                    // Resetting to identity leaves the icon face-on for the next time it is shown.
                    currLocationRectTransform.localRotation = Quaternion.identity;
                    callBack.Invoke();
                });
        }

        public void PlayDeSelectLocationAnimation(Action callBack)
        {
            var transforms = Scroller.content.GetChildren().ToList();
            var currLocationRectTransform = transforms[currentIndex].gameObject.GetComponent<RectTransform>();
            currLocationRectTransform.localEulerAngles = new Vector3(0f, 90f, 0f);

            var locationsIcon = transforms[currentIndex].GetComponent<LocationsIcon>();
            locationsIcon.SetIsInteractable(false);

            LeanTween.rotateAroundLocal(currLocationRectTransform, Vector3.up, -90f, LOCATION_VFX_TRANSITION_TIME)
                .setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
                {
                    locationsIcon.SetIsInteractable(true);
                    callBack.Invoke();
                });
        }
    }
}
