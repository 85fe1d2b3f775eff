using System.Collections.Generic;
using UniRx;

namespace Assets.Platform.InviteFriends.Scripts.Models.Abstractions
{
    /// <summary>
    /// The invitable friends list with its search filter and selection; indexes refer to the
    /// filtered list.
    /// </summary>
    public interface IFBFriendsModel
    {
        IReadOnlyReactiveProperty<IEnumerable<IFBFriendModel>> OnCollectionChanged { get; }
        IReadOnlyReactiveProperty<int> Count { get; }
        IReadOnlyReactiveProperty<int> SelectedCount { get; }
        IEnumerable<string> SelectedFriends { get; }

        void Init(IInviteFriendsDTO friends);
        void Sort(string sorter);
        IFBFriendModel GetFriendModelByIndex(int index);
        void MarkAsSelectedOrDeselectedByIndex(int index, bool isSelected);
        void MarkAsSelectedOrDeselectedAll(bool isSelected);
    }
}
