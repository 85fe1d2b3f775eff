/*
 * Shows how far the current user is toward a location's reward, using a fill bar, an "n/total"
 * text, and a glow with a filled image once the reward is complete. The view redraws from scratch
 * when the current user changes, when the selected avatars change, or when SetLocationInfo
 * supplies a location. It draws nothing until all three are available. Both models are pulled from
 * the DI container on first use and cached in their backing fields.
 */
using System;
using System.Linq;
using Assets.Platform.Common;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.View.Windows;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.PlayerStats.Scripts
{
    public class RewardsProgressView : MonoBehaviour
    {
        [SerializeField]
        private GameObject _container;
        [SerializeField]
        private GameObject _completeGlow;
        [SerializeField]
        private UserRingPicHolder _picHolder;
        [SerializeField]
        private Image _filled;
        [SerializeField]
        private Image _progressBar;
        [SerializeField]
        private Image _edge;
        [SerializeField]
        private Text _progressText;

        private Model.UsersModel _users;
        /// <summary>
        /// Resolved on first access rather than in Start, so UpdateView also works when
        /// SetLocationInfo runs before Start.
        /// </summary>
        private Model.UsersModel UsersModel => _users ?? (_users = SKLoaderInstaller.DiContainer.Resolve<Model.UsersModel>());
        private PetAvatarModel _petAvatarModel;
        private PetAvatarModel PetAvatarModel => _petAvatarModel ?? (_petAvatarModel = SKLoaderInstaller.DiContainer.Resolve<PetAvatarModel>());

        private LocationItemInfo _location;

        void Start()
        {
            UsersModel.CurrentUser.Subscribe(_ =>  UpdateView());
            PetAvatarModel.SelectedAvatars.Subscribe(_ =>  UpdateView());
        }

        public void SetLocationInfo(LocationItemInfo location)
        {
            _location = location;
            UpdateView();
        }

        private void UpdateView()
        {
            // Any missing input returns early and leaves whatever the view showed last untouched.
            if (UsersModel == null || UsersModel.CurrentUser == null || PetAvatarModel == null || PetAvatarModel.SelectedAvatars == null)
            {
                return;
            }
            var currentUser = UsersModel.CurrentUser.Value;
            if (currentUser == null || _location == null)
            {
                return;
            }
            var selectedAvatarList = PetAvatarModel.SelectedAvatars.Value;
            if (selectedAvatarList == null || selectedAvatarList.Count == 0)
            {
                return;
            }

            // Only the first reward of the location is tracked. With no rewards the container is
            // hidden and the view never counts as completed.
            CountableItem reward = _location.Dto.Rewards.FirstOrDefault();
            bool isComingSoon = _location.IsComingSoon();
            _container.SetActiveSafe(!isComingSoon && reward != null);
            _picHolder.SetActiveSafe(!isComingSoon);

            if (_picHolder != null && reward !=null)
            {
                var avatarId = reward.ItemId; 
                var avatarInfo = PetAvatarModel.FindPetAvatarById(avatarId);
                _picHolder.UpdateUserRingImage(avatarInfo.AvatarToCmsMap, PetAvatarInfo.AvatarState.Normal);
            }

            int locationProgress = currentUser.GetLocationRewardProgressBy(_location.Dto.Id);
            var rewardWinningsCount = _location.Dto.RewardsWinningsCount;

            // other way this reward is completed
            if(reward != null && PetAvatarModel.AllAvatars.Value.Any(a => a.isInInventory && a.id == reward.ItemId))
            {
                // Owning the reward avatar fills the bar whatever the stored count is. For
                // example, 2 of 5 with the avatar in inventory shows 5/5 and the glow.
                locationProgress = rewardWinningsCount;
            }

            bool isCompleted = locationProgress >= rewardWinningsCount && reward != null;
            _filled.SetActiveSafe(isCompleted);
            _progressText.SetActiveSafe(!isCompleted);
            _progressText.SetActiveSafe(!isCompleted);
            _edge.SetActiveSafe(!isCompleted);
            _completeGlow.SetActiveSafe(isCompleted);
            // The float cast keeps the fraction: 3 of 5 gives 0.6, where integer division would
            // give 0.
            _progressBar.SetFillAmountSafe((float)locationProgress / rewardWinningsCount);
            _progressText.SetTextSafe(locationProgress + "/" + rewardWinningsCount);
        }
    }
}
