/*
 * Deserialization shapes for a paged friends response: a list of friends, each with a nested
 * picture URL, plus paging cursors and a next link. InviteFriendsDTO exposes its list through
 * IInviteFriendsDTO.Friends, and FBFriend flattens the nested picture into PictureUrl.
 */
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using System.Collections.Generic;

namespace Assets.Platform.InviteFriends.Scripts.Models
{
    public class InviteFriendsDTO : IInviteFriendsDTO
    {
        /// <summary>
        /// Yields each entry of Data lazily as IFBFriendDTO.
        /// </summary>
        IEnumerable<IFBFriendDTO> IInviteFriendsDTO.Friends
        {
            get
            {
                foreach (var item in Data)
                {
                    yield return item;
                }
            }
        }

        public List<FBFriend> Data { get; set; }

        public Paging Paging { get; set; }
    }

    public class FBFriend : IFBFriendDTO
    {
        public string Name { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// Null when the picture or its data is missing, and list items then show their default
        /// sprite.
        /// </summary>
        public string PictureUrl
        {
            get
            {
                if (Picture != null && Picture.Data != null)
                {
                    return Picture.Data.Url;
                }
                return null;
            }
        }

        public Picture Picture { get; set; }
    }

    public class Picture
    {
        public PictureData Data { get; set; }
    }

    public class PictureData
    {
        public bool Is_Silhouette { get; set; }
        public string Url { get; set; }
    }

    public class Paging
    {
        public Cursors Cursors { get; set; }
        public string Next { get; set; }
    }

    public class Cursors
    {
        public string Before { get; set; }
        public string After { get; set; }
    }
}
