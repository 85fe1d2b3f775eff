using UniRx;

namespace Assets.Platform.InviteFriends.Scripts.Models.Abstractions
{
    /// <summary>
    /// One friend row as the list items bind to it.
    /// </summary>
    public interface IFBFriendModel
    {
        IReadOnlyReactiveProperty<string> FullName { get; }
        IReadOnlyReactiveProperty<string> IconURL { get; }
        IReadOnlyReactiveProperty<bool> IsSelected { get; }
    }
}
