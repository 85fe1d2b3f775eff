/*
 * Shows how far the player has progressed towards unlocking one avatar. The progress for the
 * avatar is read from the lobby's location data and the current user's profile, and it tints the
 * icon and fills a "progress/max" lock label. It is recomputed when data is applied and whenever
 * the lobby locations or the current user emit a value. The two models are resolved lazily from
 * the static DI container, not injected.
 */
using System;
using Assets.Platform.Common;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.WebApi.Models;
using Model;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.View.Windows.PetSelection
{
    public class AvatarViewProvider : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _lockText;
        [SerializeField] private Image _icon;

        /// <summary>
        /// A new Color is built on each read. It tints the icon while progress is below the
        /// maximum; unlocked avatars get white.
        /// </summary>
        private static Color LockedColor => new Color(0.218f, 0.296f, 0.371f, 1.0f);

        /// <summary>
        /// Resolved from the container on first access and cached, so Awake's subscriptions are the
        /// first thing to trigger resolution.
        /// </summary>
        private LobbyModel LobbyModel => _lobby ?? (_lobby = SKLoaderInstaller.DiContainer.Resolve<LobbyModel>());
        private LobbyModel _lobby;

        private UsersModel UsersModel => _users ?? (_users = SKLoaderInstaller.DiContainer.Resolve<UsersModel>());
        private UsersModel _users;

        private bool _isBottomScroller;
        private Assets.Scripts.Models.PetSelection.PetAvatarInfo _data;

        // Use this for initialization
        private void Awake()
        {
            // Progress is recomputed whenever locations or the current user change; the
            // subscriptions are disposed when this object is destroyed.
            LobbyModel.LocationsObservable
                .Subscribe(_ => { UpdateProgress(); })
                .AddTo(this);

            UsersModel.CurrentUser
                .Subscribe(_ => { UpdateProgress(); })
                .AddTo(this);
        }

        /// <summary>
        /// isBottomScroller only gates whether the lock label may appear. Null data hides both the
        /// label and the icon and skips the progress update.
        /// </summary>
        public void ApplyAvatarInfo(Assets.Scripts.Models.PetSelection.PetAvatarInfo data, bool isBottomScroller)
        {
            _data = data;
            _isBottomScroller = isBottomScroller;

            if (_data == null)
            {
                _lockText.SetActiveSafe(false);
                _icon.SetActiveSafe(false);
            }
            else
            {
                UpdateProgress();
            }
        }

        private void UpdateProgress()
        {
            var userProfile = UsersModel.CurrentUser.Value;

            if (_data == null || userProfile == null)
            {
                // general view
                return;
            }

            var locationInfo = LobbyModel.GetLocationInfoByRewardId(_data.id);

            if (locationInfo == null || locationInfo.Dto == null)
            {
                // in developing configuration locationInfo can be null (because of BE, he didn't fill all "Locations" and "Rings" pairs
                return;
            }

            var progress = userProfile.GetLocationRewardProgressBy(locationInfo.Dto.Id);
            var maxProgress = locationInfo.Dto.RewardsWinningsCount;

            // An avatar already owned counts as fully progressed. For example, 3 of 5 becomes 5/5,
            // which hides the label and makes the icon white.
            if (_data.isInInventory)
            {
                progress = maxProgress;
            }

            // For example, progress 3 and max 5 gives "3/5". The label is visible only on the
            // bottom scroller, and the icon uses LockedColor. At 5/5 the label is hidden on both
            // scrollers.
            _lockText.SetActiveSafe(_isBottomScroller && (progress < maxProgress));
            _lockText.SetTextSafe($"{progress}/{maxProgress}");
            _icon.SetColorSafe(progress < maxProgress ? LockedColor : Color.white);
        }
    }
}
