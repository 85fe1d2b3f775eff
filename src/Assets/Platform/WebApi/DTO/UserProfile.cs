/*
 * Models a user profile: identity, a currency wallet, progress with a custom settings type chosen
 * by the caller, an inventory, inbox messages and play statistics. The wallet helpers change only
 * balances whose keys are already in the wallet; other keys are ignored, not added. Messages also
 * act as Fb-friend entries and take their name and picture from their data map. Avatar URLs are
 * built from the configured API base URL.
 */
using System;
using System.Collections.Generic;
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO.MiniGames;

namespace Assets.Platform.WebApi.DTO
{
	/// <summary>
	/// A bonus offered to the user: ids, the items it grants, a timer and cooldown as time spans,
	/// and display text.
	/// </summary>
	public class UserBonus
	{
		public string BonusId { get; set; }

		public string StoreTypeId { get; set; }

		public string BonusTypeClientId { get; set; }

		public CountableItem[] Items { get; set; }

		public TimeSpan Timer { get; set; }

		public TimeSpan Cooldown { get; set; }

		public string Name { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
	}

	/// <summary>
	/// TSet is the type of Progress.Custom; its new() constraint repeats the one on UserProgress.
	/// </summary>
	public class UserProfile<TSet> where TSet : new()
	{
        /// <summary>
        /// Messages starts as an empty array, so reading it before any assignment doesn't give
        /// null.
        /// </summary>
        private Message[] _messages = new Message[] { };
        /// <summary>
        /// Appends "users/avatar/" and the id to the API URL with no separator, so the configured
        /// URL must already end with one.
        /// </summary>
        public string GetUserPicUrl(string userId)
        {
            return WebApiConfig.Instance.ApiUrl + "users/avatar/" + userId;
        }

        /// <summary>
        /// Same URL as GetUserPicUrl, built from this profile's UserId.
        /// </summary>
        public string UserPicUrl()
        {
            return WebApiConfig.Instance.ApiUrl + "users/avatar/" + UserId;
        }

        public string UserId { get; set; }

		public string UserName { get; set; }

        public string CountryCode { get; set; }

        /// <summary>
        /// CurrencyId to amount 
        /// </summary>
        public Dictionary<string, decimal> Wallet { get; set; }

		public UserProgress<TSet> Progress { get; set; }

		public List<InventoryItem> Inventory { get; set; }

        public Message[] Messages
        {
            get { return _messages; }
            set { _messages = value; }
        }

        public bool IsNotificationsAllowed { get; set; }

        public int WinStreak { get; set; }

        public decimal TotalWinnings { get; set; }

        public int LongestWinStreak { get; set; }

        public TimeSpan TotalTimePlayed { get; set; }

        public TimeSpan FastestWin { get; set; }

        /// <summary>
        /// TryGetValue sets value to 0 for a missing key, so unknown currencies read as 0. A null
        /// Wallet throws.
        /// </summary>
        public decimal GetCurrencyValue(string key)
		{
			decimal value = 0;

			Wallet.TryGetValue(key, out value);

			return value;
		}

		/// <summary>
		/// Overwrites only existing keys; a currency not in the wallet is ignored.
		/// </summary>
		public void SetCurrencyValue(string key, decimal value)
		{
			if (Wallet.ContainsKey(key))
			{
				Wallet[key] = value;
			}
		}

		/// <summary>
		/// For an existing key, a balance of 100 with delta 25 becomes 125.
		/// </summary>
		public void AddCurrencyValue(string key, decimal delta)
		{
			if (Wallet.ContainsKey(key))
			{
				Wallet[key] += delta;
			}
		}

		/// <summary>
		/// There is no lower bound: a balance of 10 with delta 25 becomes -15. Unknown keys are
		/// ignored.
		/// </summary>
		public void ReduceCurrencyValue(string key, decimal delta)
		{
			if (Wallet.ContainsKey(key))
			{
				Wallet[key] -= delta;
			}
		}
	}

    /// <summary>
    /// An inbox message that also serves as an Fb-friend entry through explicit interface members.
    /// </summary>
    public class Message: IFBFriendDTO
    {
        /// <summary>
        /// Attachments and Data start empty rather than null.
        /// </summary>
        private CountableItem[] _attachments = new CountableItem[] { };

        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public string Id { get; set; }


        public string Type { get; set; }

        public DateTime Created { get; set; }


        public CountableItem[] Attachments
        {
            get { return _attachments; }
            set { _attachments = value; }
        }


        public string Title { get; set; }


        public string Body { get; set; }

        public Dictionary<string, object> Data
        {
            get { return _data; }
            set { _data = value; }
        }


        /// <summary>
        /// The friend id is the message id itself.
        /// </summary>
        string IFBFriendDTO.Id { get { return this.Id; } }


        /// <summary>
        /// The indexer throws KeyNotFoundException if Data has no "user_name" entry.
        /// </summary>
        string IFBFriendDTO.Name { get { return Data["user_name"].ToString(); } }


        /// <summary>
        /// Throws the same way if Data has no "avatar" entry.
        /// </summary>
        string IFBFriendDTO.PictureUrl { get { return Data["avatar"].ToString(); } }
    }

    /// <summary>
    /// By default has Custom object as progress object
    /// </summary>
    public class UserProfile: UserProfile<PlatUserCustomSettings>
	{
	}

	/// <summary>
	/// The default custom settings type for UserProfile; it carries bonus-game progress.
	/// </summary>
	public class PlatUserCustomSettings
	{
		public BonusGamesProgress BonusGamesProgress { get; set; }
    }
}
