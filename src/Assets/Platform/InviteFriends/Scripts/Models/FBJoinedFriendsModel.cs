/*
 * Holds the friends who joined through an invite, all sharing one coin reward per friend. Init
 * always clears first, so passing null leaves the model empty with zero count and coins.
 * JoinedMessagesIds lazily exposes the ids for claiming, and Clear resets both reactive values so
 * bound views hide.
 */
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Assets.Platform.InviteFriends.Scripts.Models
{
    public class FBJoinedFriendsModel : IFBJoinedFriendsModel
    {
        private readonly List<FBFriendModel> _joinedFriends = new List<FBFriendModel>();
        private readonly ReactiveProperty<decimal> _coinsPerUser = new ReactiveProperty<decimal>();
        private readonly ReactiveProperty<int> _joinedCount = new ReactiveProperty<int>();

        public IReadOnlyReactiveProperty<int> JoinedCount => _joinedCount;

        public IReadOnlyReactiveProperty<decimal> CoinsPerUser => _coinsPerUser;

        /// <summary>
        /// The query is lazy and reads whatever the list holds when it is enumerated.
        /// </summary>
        public IEnumerable<string> JoinedMessagesIds => _joinedFriends
            ?.Where(f => f != null && f.Id != null)
            ?.Select(f => f.Id.Value);

        public void Init(IEnumerable<IFBFriendDTO> friends, decimal coins)
        {
            Clear();
            // Returns after the clear, so the coins and count stay at 0.
            if (friends == null) return;

            _coinsPerUser.Value = coins;

            foreach (var item in friends)
            {
                _joinedFriends.Add(new FBFriendModel(item));
            }
            // Set last, after coins, so a JoinedCount subscriber already sees the matching
            // CoinsPerUser.
            _joinedCount.Value = _joinedFriends.Count;
        }

        public IFBFriendModel GetFriendModelByIndex(int index)
        {
            return _joinedFriends[index];
        }

        public void Clear()
        {
            _joinedFriends.Clear();
            _joinedCount.Value = 0;
            _coinsPerUser.Value = 0;
        }
    }
}
