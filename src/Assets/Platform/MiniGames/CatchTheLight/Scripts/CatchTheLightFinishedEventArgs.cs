/*
 * Event data for the end of a game: the prize amount, the win flag and the multi-bonus payload.
 */
using Assets.Platform.WebApi.DTO.MiniGames;
using System;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    public class CatchTheLightFinishedEventArgs : EventArgs
    {
        public long Prize;
        public bool IsWin;
        public MultiBonusData Data;
    }
}
