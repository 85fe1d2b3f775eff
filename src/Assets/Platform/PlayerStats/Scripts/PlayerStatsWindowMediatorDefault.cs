/*
 * Fixes the generic mediator to the default user profile, its custom settings and the base window
 * view, so a UsersModelDefault can be passed in directly; an empty currency key becomes "coins" in
 * ShowView.
 */
using Assets.Platform.WebApi.DTO;
using UnityEngine;

namespace Assets.Platform.PlayerStats.Scripts
{
    public class PlayerStatsWindowMediatorDefault : PlayerStatsWindowMediatorBase<UserProfile, PlatUserCustomSettings, PlayerStatsWindowBase>
    {
        public PlayerStatsWindowMediatorDefault(UsersModelDefault usersModel, PlayerStatsWindowBase playerStatsWindow, string currencyKey = "")
            :base(usersModel, playerStatsWindow, currencyKey)
        {
            
        }
    }
}
