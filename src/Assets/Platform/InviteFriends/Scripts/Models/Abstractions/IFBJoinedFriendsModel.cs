using System.Collections.Generic;
using UniRx;

namespace Assets.Platform.InviteFriends.Scripts.Models.Abstractions
{
    /// <summary>
    /// Friends who joined through an invite, with the coins each one brings.
    /// </summary>
    public interface IFBJoinedFriendsModel
    {
        IReadOnlyReactiveProperty<int> JoinedCount { get; }
        IReadOnlyReactiveProperty<decimal> CoinsPerUser { get; }
        IEnumerable<string> JoinedMessagesIds { get; }

        void Init(IEnumerable<IFBFriendDTO> friends, decimal coins);
        IFBFriendModel GetFriendModelByIndex(int index);
        void Clear();
    }
}
