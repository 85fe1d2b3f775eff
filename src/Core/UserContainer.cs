/*
 * Groups one player's desk, provider, rules and bridge; its index in GameRoom.Users marks user or
 * bot.
 */
using Assets.Scripts.WebApi.Models;
using Controller;
using Model;

namespace Core
{
    public class UserContainer
    {
        public UserDeskModel UserDesk { get; set; }
        public MultiplayerUserProvider User { get; set; }
        public DefaultSolitaireRules Rules { get; set; }
        public IServerMultiplayerBridge Bridge { get; set; }
    }
}
