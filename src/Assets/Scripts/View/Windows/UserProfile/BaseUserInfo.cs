/*
 * Shows a user's name, ring picture and Facebook avatar. Ring picture and Facebook icon are
 * null-checked, so a prefab may omit them. The members are virtual, so derived views can change
 * reset, ring and name handling.
 */
using Assets.Platform.Common;
using Assets.Platform.PlayerStats.Scripts;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.WebApi;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;
using System;

namespace Assets.Scripts.View.Windows.UserProfile
{
    public class BaseUserInfo : MonoBehaviour
    {
        [SerializeField] UserRingPicHolder userPic;
        [SerializeField] private PlayerFbIcon FbIcon;
        [SerializeField] Text userName;

        /// <summary>
        /// Clears the name, hides the ring and clears the Facebook picture with no callback.
        /// UpdateUserRingImage re-shows the ring.
        /// </summary>
        public virtual void ResetAvatar()
        {
            UpdateUserName(String.Empty);

            var whellHolder = userPic;
            
            if (whellHolder != null)
            {
                whellHolder.gameObject.SetActive(false);
            }

            if (FbIcon != null)
            {
               FbIcon.SetUrl(null, null);
            }
        }

        /// <summary>
        /// Reactivates the ring holder hidden by ResetAvatar. isStopSpinnerAfterUpdate is not read
        /// in this implementation.
        /// </summary>
        public virtual void UpdateUserRingImage(string ringId, bool isStopSpinnerAfterUpdate = true)
        {
            if (userPic != null)
            {
                userPic.gameObject.SetActive(true);
                userPic.UpdateUserRingImage(ringId, PetAvatarInfo.AvatarState.Normal);
            }
        }

        public void UpdateFbAvatar(string url, Action onReadyCallback = null)
        {
            if (FbIcon != null)
            {
                FbIcon.SetUrl(url, onReadyCallback);
            }
        }
        
        public virtual void UpdateUserName(string textName)
        {
            userName.SetTextSafe(textName);
        }
    }
}
