/*
 * Exposes the current user profile as a read-only reactive value; the settings type must have a
 * parameterless constructor.
 */
using Assets.Platform.WebApi.DTO;
using UniRx;

namespace Assets.Platform.PlayerStats.Scripts
{
    public interface IUsersModelReactive<TUserProfile, TUserProfileCustomSettings> where TUserProfile : UserProfile<TUserProfileCustomSettings>
        where TUserProfileCustomSettings : new()
    {
        IReadOnlyReactiveProperty<TUserProfile> CurrentUser { get; }
    }
}
