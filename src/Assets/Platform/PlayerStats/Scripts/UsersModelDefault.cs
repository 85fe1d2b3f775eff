/*
 * Holds the current user profile as a reactive property. Each time the platform reports ready with
 * true, it requests the profile from a PlatformUserService it creates itself. It stores the
 * result, which notifies subscribers such as the stats mediator.
 */
using System;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using UniRx;

namespace Assets.Platform.PlayerStats.Scripts
{
    public class UsersModelDefault : IUsersModelReactive<UserProfile, PlatUserCustomSettings>
    {
        private PlatformMain _platformMain;
        private PlatformUserService _platformUserService;
        private ReactiveProperty<UserProfile> _currentUser = new ReactiveProperty<UserProfile>();
        public IReadOnlyReactiveProperty<UserProfile> CurrentUser { get { return _currentUser; } }

        public UsersModelDefault(PlatformMain platformMain)
        {
            _platformMain = platformMain;
            _platformUserService = new PlatformUserService();

            _platformMain.PlatformReady.Where(l => l).Subscribe(_ =>
            {
                _platformUserService.GetProfile((profile) =>
                {
                    _currentUser.Value = profile;
                });
            });
        }
    }
}
