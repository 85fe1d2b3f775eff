/*
 * Client calls for bonus games. One gets a ticket from a payment id and location; another claims a
 * prize against a ticket id with a location. A third reads settings. Ticket and claim calls use
 * RequestAuth, and the claim also has an observable form. Settings uses Request instead.
 */
using System;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.WebApi.MiniGamesServices;
using System.Collections.Generic;
using UniRx;

namespace Assets.Platform.WebApi.MiniGamesServices
{
    public class ClaimPrizeResult
    {
        public bool Success { get; set; }
    }

    public class GetTicketResult
    {
        public string Ticket { get; set; }
    }

    /// <summary>
    /// The prize is a list of countable items claimed against TicketId.
    /// </summary>
    public class ClaimPrizeViewModel
    {
        public string TicketId { get; set; }
        public List<CountableItem> Prize { get; set; }
        public string LocationId { get; set; }
    }

    public class GetTicketViewModel
    {
        public string PaymentId { get; set; }
        public string LocationId { get; set; }
    }


    public class BonusGameService : ServerWebApi
    {
        /// <summary>
        /// Action paths shared by the callback and observable forms; they are protected so
        /// subclasses can use them.
        /// </summary>
        protected const string GetTicketAction = "bonusGame/getTicket";

        protected const string ClaimPrizeAction = "bonusGame/claimPrize";

        protected const string SettingsAction = "bonusGame/settings";

        public void GetTicket(GetTicketViewModel ticketViewModel, System.Action<GetTicketResult> callback)
        {
            RequestAuth(GetTicketAction, ticketViewModel, callback);
        }

        public void ClaimPrize(ClaimPrizeViewModel claimPrizeView, System.Action<ClaimPrizeResult> callback)
        {
            RequestAuth(ClaimPrizeAction, claimPrizeView, callback);
        }

        /// <summary>
        /// The same claim request as the callback form, returned as an observable of the result.
        /// </summary>
        public IObservable<ClaimPrizeResult> ClaimPrize(ClaimPrizeViewModel claimPrizeView)
        {
            return RequestAuthObservable<ClaimPrizeResult, ClaimPrizeViewModel>(ClaimPrizeAction, claimPrizeView);
        }

        public void Settings(System.Action<BonusGameSettings> callback)
        {
            // Uses Request rather than RequestAuth, unlike the other calls here.
            Request(SettingsAction, callback);
        }
    }

    /// <summary>
    /// Bonus-game settings from the server, holding only an enable flag.
    /// </summary>
    public class BonusGameSettings
    {
        public bool Enabled { get; set; }
    }
}
