/*
 * Opens the friend-invite popup for a logged-in Facebook user and otherwise asks them to connect.
 * The scene's InviteFriendsHolder is found on first use and, once the platform reports ready,
 * wired so that search text filters IFBFriendsModel, the close button toggles the popup and the
 * invite button sends requests. Showing the popup fetches invitable friends, toggles the view and
 * then loads the friends into the model the view reads. Each invite carries a JSON payload tagged
 * "invite_friend", the same message type JoinedFriendsController looks for in profile messages.
 */
using System;
using Object = UnityEngine.Object;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using Assets.Platform.InviteFriends.Scripts.View;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Newtonsoft.Json;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

namespace Assets.Platform.InviteFriends.Scripts.Controllers
{
    public class InviteFriendsController
    {
        private InviteFriendsHolder _view;

        [Inject] private FeaturesService _featuresService;
        [Inject] private PlatformMain _platformMain;
        [Inject] private SimpleSoundHelper _soundHelper;
        [Inject] private FaceBook _facebook;
        [Inject] private IFBFriendsModel _fbFriendsModel;
        [Inject] private InGameSettingsModel _settings;
        [Inject] private PlatformUserService _userService;

        public InviteFriendsController()
        {
        }

        private void TryResolveView()
        {
            // The lookup and wiring run only while _view is unset, so the handlers are attached
            // once.
            if (_view == null)
            {
                _view = Object.FindObjectOfType<InviteFriendsHolder>();
                // First() takes the first true readiness value and then completes, so this wiring
                // never repeats even if readiness changes later.
                _platformMain.PlatformReady.Where(r => r).First().Subscribe(_ =>
                {
                    var data = _featuresService.GetFeature<FbInviteFeature>();
                    _view.SetTextData(data.FbInviteTitle, data.FbInviteDescription);
                    _view.OnCloseClickEvent += View_OnCloseClickEventHandler;
                    _view.SearchBarText.Subscribe(OnSearchBarTextChanged);
                    _view.OnInviteClickEvent += InviteFriend;
                });
            }
        }

        public void OnSearchBarTextChanged(string text)
        {
            _fbFriendsModel.Sort(text);
        }

        private void View_OnCloseClickEventHandler()
        {
            _view.OnShowHide();
        }

        public void ShowInvitePopup()
        {
            _soundHelper.PlayButtonTap(1f);
            if (_facebook.IsLoggedIn)
            {
                TryResolveView();
                // The view is toggled as soon as the friend list arrives, before the model is
                // filled with it.
                GetInvitableFriends(_view.OnShowHide);
            }
            else
            {
                _facebook.ShowConnectToFaceBookPopup();
            }
        }

        private void GetInvitableFriends(System.Action callback)
        {
            _facebook.GetInvitableFriends(frends =>
            {
                callback?.Invoke();
                _fbFriendsModel.Init(frends);
            });
        }

        private void InviteFriend()
        {
            // Null profiles are skipped. Each click adds its own subscription to the profile
            // stream.
            _userService.GetProfileObservable()
                 .Where(p => p != null)
                 .Subscribe(p =>
                 {
                     // The payload pairs the "invite_friend" tag with the inviter's UserId, so a
                     // joined friend's message can be traced back to the inviter.
                     var d = JsonConvert.SerializeObject(new
                     {
                         message = "invite_friend",
                         value = p.UserId,
                     });

                     // SelectedFriends reads the full list, so friends hidden by the current
                     // search are invited too if they are still selected.
                     _facebook.InviteFriends(_fbFriendsModel.SelectedFriends.ToList(), "JalsaNia", d);
                 });
        }
    }
}
