/*
 * Contract for invite data: the friends to offer, as IFBFriendDTO entries.
 */
using System.Collections.Generic;

namespace Assets.Platform.InviteFriends.Scripts.Models.Abstractions
{
    public interface IInviteFriendsDTO
    {
        IEnumerable<IFBFriendDTO> Friends { get; }
    }
}
