/*
 * Runs the pet avatar carousel. Arrow, swipe and select events from the view update a stored
 * index. That index decides the arrow visibility and which of the Select, Selected or Unlock
 * controls appear. Unlock progress comes from the lobby location whose reward matches the avatar
 * and from the user's progress there. Choosing an avatar selects it in PetAvatarModel and raises
 * OnPetAvatarSelected with its id. Model streams for the current avatar and the avatar list rebind
 * and rescroll the view, and the window hides when the session returns to Lobby.
 */
using System;
using System.Linq;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.WebApi.Models;
using Model;
using UniRx;
using UnityEngine.UI;
using UnityEngine;
using Zenject;
using Mediator;
using Assets.Scripts.View.Windows.PetSelection;

namespace Mediator
{
    public class PetSelectionWindowMediator : RuntimeMediator<PetSelectionWindow>
    {
        private readonly GameSessionModel _sessionModel;

        private UsersModel _usersModel;
        private PetAvatarModel _petAvatarModel;
        private Assets.Scripts.Models.Lobby.LobbyModel _lobby;
        

        public PetSelectionWindowMediator(PetSelectionWindow view, GameSessionModel model) : base(view)
        {
            this._sessionModel = model;
        }

        public event Action<string> OnPetAvatarSelected;

        /// <summary>
        /// This is the carousel position copied from the view. UpdateSelectionButton and
        /// OnChooseButtonClicked pass it to GetPetAvatarById, so it has to be refreshed before
        /// either one runs.
        /// </summary>
        private int _currentIndex;
        private SimpleSoundHelperKS _soundHelper;
        private TutorialModel _tutorialModel;

        public override void OnStart()
        {
            _lobby = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<Assets.Scripts.Models.Lobby.LobbyModel>();
            base.OnStart();
            _soundHelper = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();

            // Skip(1) ignores the first emission, so only later changes to Lobby hide the window.
            this.DisposeAtDestroy(_sessionModel.GameState.
                Skip(1).
                Subscribe(x =>
            {
                if (x == EGameState.Lobby)
                {
                    View.Hide();
                }
            }));

            this.View.OnClose += () =>
            {
                this.BackToLobby(true);
            };

            this.View.OnLeftBtnClicked += () =>
            {
                // The index is copied after the scroll and before UpdateButtons, because the
                // selection logic reads _currentIndex rather than the view.
                this.View.ScrollLeft();
                _currentIndex = this.View.CurrentIndex;

                _soundHelper.PlayScrollingButton();

                this.UpdateButtons();
            };

            this.View.OnRightBtnClicked += () =>
            {
                this.View.ScrollRight();
                _currentIndex = this.View.CurrentIndex;

                _soundHelper.PlayScrollingButton();

                this.UpdateButtons();
            };

            this.View.OnCurrentItemIndexChanged += (ind) =>
            {
                // On a swipe the view supplies the new index directly.
                _currentIndex = ind;

                _soundHelper.PlayScrollingButton();

                this.UpdateButtons();
            };


            this.View.OnPetAvatarSelected += () =>
            {
                this.OnChooseButtonClicked();
            };

            // These two subscriptions are tied to DisposeAtDestroy, like the game state one
            // above.
            this.DisposeAtDestroy(this._petAvatarModel.CurrentAvatar.Subscribe(OnCurrentAvatar));
            this.DisposeAtDestroy(this._petAvatarModel.SelectedAvatars.Subscribe(OnDataUpdated));
        }

        /// <summary>
        /// A null list is ignored. Otherwise the view scrolls to the item flagged isSelected, or to
        /// the first item when none is flagged, and the index follows.
        /// </summary>
        private void OnDataUpdated(System.Collections.Generic.List<PetAvatarInfo> _petAvatarData)
        {
            if (_petAvatarData != null)
            {
                this.View.BindDataToItems(_petAvatarData);

                PetAvatarInfo currentAvatar = _petAvatarData.Where(item => item.isSelected).Select(item => item).FirstOrDefault();
                if (currentAvatar != null)
                {
                    this.View.ScrollToItem(currentAvatar);
                    _currentIndex = this.View.CurrentIndex;
                }
                else {
                    this.View.ScrollTo(0, true);
                    _currentIndex = 0;
                    //При первом входе и если нет активного аватара
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// This scrolls the view but leaves _currentIndex unchanged, so UpdateSelectionButton still
        /// works from the stored index.
        /// </summary>
        private void OnCurrentAvatar(PetAvatarInfo _petAvatarData)
        {
            if (_petAvatarData != null)
            {
                this.View.ScrollToItem(_petAvatarData);
                this.View.SetArrowButtonsVisibility(!this.View.IsCurrentItemFirst, !this.View.IsCurrentItemLast);

                this.UpdateSelectionButton();
            }
        }

        private void UpdateSelectionButton()
        {
            // All select controls are hidden first, so each early return below leaves none of them
            // visible.
            this.View.HideSelectButtons();
            PetAvatarInfo petAvatarInfo = this._petAvatarModel.GetPetAvatarById(_currentIndex);

            if (petAvatarInfo == null)
            {
                return;
            }

            LocationItemInfo locationInfo = this._lobby.GetLocationInfoByRewardId(petAvatarInfo.id);
            if (locationInfo == null || locationInfo.Dto == null)
            {
                return;
            }

            this.View.SetLocationIcon(locationInfo.Dto.Position);

            // An avatar that is already selected shows only the Selected state.
            if (petAvatarInfo.isSelected == true)
            {
                this.View.SetSelectedBtnStatus(true);
                this.View.SetSelectBtnStatus(false);
                this.View.SetUnlockBtnStatus(false, 0f);
                return;
            }

            SkUserProfile user = _usersModel.CurrentUser.Value;
            if (user == null)
            {
                return;
            }

            // Progress is the user's count at the location that rewards this avatar, compared with
            // the location's required winnings count.
            int userProgress = user.GetLocationRewardProgressBy(locationInfo.Dto.Id);
            int requriedProgress = locationInfo.Dto.RewardsWinningsCount;
            Assets.Platform.WebApi.DTO.CountableItem reward = locationInfo.Dto.Rewards.FirstOrDefault();

            if (reward != null)
            {
                //проверка есть ли в списке такой юнит
                if (this._petAvatarModel != null && this._petAvatarModel.AllAvatars != null && this._petAvatarModel.AllAvatars.Value != null && this._petAvatarModel.AllAvatars.Value.Any(a => a != null && a.isInInventory == true && a.id == reward.ItemId))
                {
                    // If the reward item is already in the inventory, progress counts as complete
                    // whatever the count says.
                    userProgress = requriedProgress;
                }
            }  

            // With 3 of 5 wins, Select stays hidden and Unlock shows a fill of 0.6. At 5 of 5,
            // Select shows and Unlock hides.
            this.View.SetSelectBtnStatus(userProgress >= requriedProgress);
            this.View.SetUnlockBtnStatus(userProgress < requriedProgress, (float)userProgress / (float)requriedProgress);
            this.View.SetSelectedBtnStatus(false);
        }

        private void UpdateButtons()
        {
            this.View.SetArrowButtonsVisibility(!this.View.IsCurrentItemFirst, !this.View.IsCurrentItemLast);
            this.UpdateSelectionButton();
        }

        private void OnChooseButtonClicked(bool withSound = true)
        {
            PetAvatarInfo petAvatar = this._petAvatarModel.GetPetAvatarById(_currentIndex);

            if (petAvatar == null)
                return;


            // Picking the avatar already in use returns before selecting, raising the event or
            // playing a sound; avatars are compared by AvatarToCmsMap.
            if (this._petAvatarModel.CurrentAvatar.Value != null && this._petAvatarModel.CurrentAvatar.Value.AvatarToCmsMap == petAvatar.AvatarToCmsMap)
            {
                return;
            }

            this._petAvatarModel.SelectPetAvatar(_currentIndex);

            if (this.OnPetAvatarSelected != null)
            {
                this.OnPetAvatarSelected(petAvatar.id);
            }

            if (!withSound)
            {
                return;
            }

            _soundHelper.PlaySelected();
        }

        private void BackToLobby(bool withSound = true)
        {
            // Back only plays the tap sound and hides the window. The return to the lobby itself
            // is not handled here.
            if (withSound)
            {
                _soundHelper.PlayButtonTap();
            }

            this.View.Hide();
        }
    }
}
