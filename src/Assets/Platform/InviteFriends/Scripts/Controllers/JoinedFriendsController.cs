/*
 * Turns the player's profile messages into joined-friend rewards and redeems them. After the
 * platform first reports ready, every non-null profile that has messages rebuilds
 * IFBJoinedFriendsModel from its "invite_friend" messages. The coin amount comes from the first
 * such message. ClaimPrize sends the message ids back through PlatformUserService.HandleMessages,
 * empties the model and raises OnPrizeClaimed once the server call emits.
 */
using Assets.Platform.InviteFriends.Scripts.Models;
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using System;
using System.Linq;
using UniRx;
using Zenject;

namespace Assets.Platform.InviteFriends.Scripts.Controllers
{
    public class JoinedFriendsController : IInitializable
    {
        private const string MessageId = "invite_friend";
        [Inject] private PlatformMain _platformMain;
        [Inject] private PlatformUserService _userService;
        [Inject] private BonusManager _bonusManager;
        [Inject] private IFBJoinedFriendsModel _joinedFriendsModel;

        /// <summary>
        /// Raised from the HandleMessages callback, after the model has already been cleared.
        /// </summary>
        public event Action OnPrizeClaimed;

        public void Initialize()
        {
            _platformMain.PlatformReady.Where(r => r).First().Subscribe(_ =>
            {
                InitModel();
            });
        }

        public void ClaimPrize()
        {
            if (_joinedFriendsModel.JoinedMessagesIds != null)
            {
                // ToArray captures the ids before Clear runs, because JoinedMessagesIds is a lazy
                // query over the list that Clear empties.
                _userService.HandleMessages(_joinedFriendsModel.JoinedMessagesIds.ToArray()).Subscribe(_ =>
                {
                    OnPrizeClaimed?.Invoke();
                });
            }
            // Runs at once rather than waiting for the server, so the joined count drops to zero
            // immediately.
            _joinedFriendsModel.Clear();
        }

        private void InitModel()
        {
            _userService.GetProfileObservable()
                .Where(profile => profile != null && profile.Messages != null)
                .Subscribe(profile =>
                {
                    // Stays 0 unless the first matching message has a CountableItem as its first
                    // attachment. That amount applies to every joined friend, so 3 messages with
                    // an attachment of 100 give 100 per friend.
                    decimal coins = 0;
                    Message msgType = profile.Messages.FirstOrDefault(m => m != null && m.Type == MessageId);
                    if(msgType != null && msgType.Attachments != null)
                    {
                        var atachment = msgType.Attachments.FirstOrDefault() as CountableItem;
                        if(atachment != null)
                        {
                            coins = atachment.Amount;
                        }
                    }

                    var choosenMessages = profile.Messages.Where(m => m != null && m.Type.Equals(MessageId));
                    // Cast requires each matching Message to be an IFBFriendDTO. Their Id values
                    // become the ids that ClaimPrize sends back.
                    var choosenFriends = choosenMessages.Cast<IFBFriendDTO>();

                    _joinedFriendsModel.Init(choosenFriends, coins);
                });
        }
    }
}
