/*
 * Keeps a client copy of leaderboards and checks the player's inventory for leaderboard prize
 * items. Init stores currency and location, starts a refresh that reschedules itself with a delay
 * of 60, and refreshes again on each later ready signal from the platform. A refresh fetches
 * leaderboards, then in UpdateServerResponse arms the contest-end timer, fetches the item catalog,
 * resolves the currency image, raises OnUpdatedEvent, and finally reads profile and settings to
 * compute prize coins and possibly raise OnNeedShowWinPopupEvent. CollectWinPrize spends those
 * prize items; Stop disposes the observer and cancels both timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.WebApi.Core;
using UniRx;
using Assets.Platform.Common;

namespace Assets.Platform.LeaderBoard.Scripts
{
	public class LeaderBoard
	{
		/// <summary>
		/// Leaderboard List (index=0 default leaderboard)
		/// </summary>
		private List<LeaderboardViewModel> leaderBoardsList;
		/// <summary>
		/// Item catalog from the latest items response; prize and coin lookups read it, and it
		/// stays null until the first response.
		/// </summary>
		private List<ItemViewModel> allItems;
		private UserProfile<PlatUserCustomSettings> playerProfile;

		private LeaderboardService leaderboardService;
		private decimal winPrizeCoins = 0;
		private int winPlace = 0;
		private string currencyId;
		private string currencyImageId;
		private string currencyImageUrl;
		private string winImageId;
		/// <summary>
		/// Both DelayCall ids are kept so a pending call can be cancelled before rescheduling,
		/// leaving at most one chain of each.
		/// </summary>
		private int contestEndTimerDelayCallId = 0;
		private int repeatableUpdateDelayCallId = 0;

		private ItemsService itemsService;
		private ImagesService imagesService;
		private PlatformUserService platformUserService;
		private ApplicationService applicationService;
		private AuthService _authService;
		private IDisposable _loginObserver;
		private string _locationId = string.Empty;
		private PlatformMain _platformMain;

		/// <summary>
		/// Empty default handlers let these events be raised with no subscribers.
		/// </summary>
		public event EventHandler PrizeUsed = (a, b) => { };
		public event EventHandler DefaultContestFinished = (a, b) => { };

		protected LeaderBoard(LeaderboardService leaderboardService, ItemsService itemsService, ImagesService imagesService, PlatformUserService platformUserService, ApplicationService applicationService, AuthService authService, PlatformMain platformMain)
		{
			this.leaderboardService = leaderboardService;
			this.itemsService = itemsService;
			this.imagesService = imagesService;
			this.platformUserService = platformUserService;
			this.applicationService = applicationService;
			this._authService = authService;
			this._platformMain = platformMain;
		}

		public event Action OnUpdatedEvent;
		public event Action OnNeedShowTopListEvent;
		public event Action OnNeedShowWinPopupEvent;

		#region Public Fields
		public void ShowTopListPopup()
		{
			// The check reads leaderBoardsList as it stands after the request is issued; the event
			// fires only if some response has already been stored.
			UpdateFromServer();
			if (leaderBoardsList != null)
			{
				if (this.OnNeedShowTopListEvent != null)
				{
					this.OnNeedShowTopListEvent();
				}
			} else
			{
				Debug.LogError("[ShowTopListPopup] Leaderboard is not updated");
			}
		}

		public void Init(string currencyId, string locationId = null)
		{
			Debug.Log("Leaderboard init! currencyID=" + currencyId);
			this.currencyId = currencyId;
			this._locationId = locationId;
			this.OnRepeatUpdateFromServer();
			// Init has already refreshed, so the first true value is skipped; each later true
			// refreshes and restarts the repeat timer.
			this._loginObserver = this._platformMain.PlatformReady
				.Where(l => l)
				.Skip(1)
				.Subscribe(_ =>
				{
					this.OnRepeatUpdateFromServer();
				});
		}

		public void Stop()
		{
			this._loginObserver.Dispose();
			DelayCall.Cancel(this.repeatableUpdateDelayCallId);
			DelayCall.Cancel(this.contestEndTimerDelayCallId);
			// Resets to an empty, non-null list, so IsDefaultLeaderBoardAvailable reports false
			// afterwards.
			this.leaderBoardsList = new List<LeaderboardViewModel>();
		}

		/// <summary>
		/// Updates leaderboard data from server
		/// </summary>
		public void UpdateFromServer()
		{
			Debug.Log("<color=green>TRY GetAll Leaderboards</color>");
			if (this.leaderboardService == null)
			{
				Debug.Log(ExtHelpers.ToColorRed("Something wrong! LeaderboardService.Instance == null"));
				return;
			}

			if (string.IsNullOrEmpty(this._locationId))
			{
				// Without a location all leaderboards are fetched; with one, only the first value
				// of the location stream is used.
				this.leaderboardService.GetAll(this.UpdateServerResponse);
			}
			else
			{
				leaderboardService.GetByLocationIdObservable(this._locationId)
					.First()
					.Subscribe(this.UpdateServerResponse);
			}
		}

		public void OnLocationIdChanged(string locationId)
		{
			this._locationId = locationId;
			this.UpdateFromServer();
		}

		protected void UpdateServerResponse(List<LeaderboardViewModel> lbList)
		{
			leaderBoardsList = lbList;
			if (IsDefaultLeaderBoardAvailable)
			{
				Debug.Log(ExtHelpers.ToColorGreen("Default Leaderboards received! Scores.Count=" + lbList[0].Scores.Count));
			}
			//Setup function CheckContestEndTimer
			SetupCheckContestEndTimer();

			itemsService.GetAll(
				(items) =>
				{
					allItems = items;
					VerifyResponce();

					// The currency image is resolved once and only after the image service reports
					// ready, so CurrencyImageUrl may stay null for a while.
					if (string.IsNullOrEmpty(this.currencyImageUrl))
					{
						var currencyItem = allItems.FirstOrDefault(i => i.Id == this.currencyId);
						if (currencyItem != null)
						{
							this.imagesService.IsReady.Where(r => r).First().Subscribe(_ =>
							{
								this.currencyImageId = currencyItem.ImageId;
								this.currencyImageUrl = this.imagesService.GetImageUrl(currencyItem.ImageId);
							});
						}
					}

					//Call event OnUpdated
					if (this.OnUpdatedEvent != null)
					{
						this.OnUpdatedEvent();
					}

					platformUserService.GetProfile((profile) =>
					{
						playerProfile = profile;
						// With an empty inventory the prize check is skipped and winPrizeCoins
						// keeps its previous value.
						if (profile.Inventory.Count > 0)
						{
							applicationService.GetSettings((settings) =>
							{
							//free lunch winning check
								winPrizeCoins = CalculateWinPrizeCoins(settings.LeaderboardPrizeLabelId);
								Debug.Log("this.winPrizeCoins = " + this.winPrizeCoins);
								if (this.OnNeedShowWinPopupEvent != null && this.winPrizeCoins > 0)
								{
									this.OnNeedShowWinPopupEvent();
								}
						});
						}
					});
				});
		}

		private void OnRepeatUpdateFromServer()
		{
			this.UpdateFromServer();
			DelayCall.Cancel(this.repeatableUpdateDelayCallId);
			// Cancelling first ensures that Init, a ready signal and the timer itself never leave
			// two repeat chains running.
			this.repeatableUpdateDelayCallId = DelayCall.Invoke(this.OnRepeatUpdateFromServer, 60);
		}

		private void VerifyResponce()
		{
			if(IsDefaultLeaderBoardAvailable)
			{
				var userScore = this.DefaultLeaderBoard.UserScore;
				var scores = this.DefaultLeaderBoard.Scores;
				// Position is treated as 1-based: position 3 is compared with scores[2].
				// Mismatches are only logged, never corrected.
				if(userScore.Position > 0 && userScore.Position < scores.Count)
				{
					var correctUserScore = scores[userScore.Position - 1];
					if(correctUserScore.Position != userScore.Position 
						|| correctUserScore.Score != userScore.Score 
						|| correctUserScore.UserAvatar != userScore.UserAvatar 
						|| correctUserScore.UserId != userScore.UserId 
						|| correctUserScore.UserName != userScore.UserName)
					{
						Debug.LogWarning("[Responce verefication issue] UserScore (position=" + userScore.Position + ") from DefaultLeaderBoard not equal to the same user in Scores list: \n userScore.UserId=" + userScore.UserId + " position[" + userScore.Position + "].UserId=" + correctUserScore.UserId
							 + "\n userScore.UserName=" + userScore.UserName + " position[" + userScore.Position + "].UserId=" + correctUserScore.UserName);
					}
				}
			}
		}

		private void SetupCheckContestEndTimer()
		{
			// The timer is armed only for a positive value; otherwise any earlier contest timer
			// stays pending. An end date 3 seconds past gives -3 + 5 = 2, so it still fires.
			var secLeft = this.DefaultLeaderBoardContestSecondsLeft;
			if (secLeft > 0)
			{
				DelayCall.Cancel(this.contestEndTimerDelayCallId);
				this.contestEndTimerDelayCallId = DelayCall.Invoke(this.ContestEndTimer_Elapsed, secLeft);
			}
		}

		private void ContestEndTimer_Elapsed()
		{
			Debug.Log("ContestEndTimer_Elapsed");
			// Raises the finish event, then refreshes; the refresh re-arms the timer if the next
			// contest has a future end date.
			DefaultContestFinished?.Invoke(this, null);
			this.UpdateFromServer();
		}

		private decimal CalculateWinPrizeCoins(string leaderboardPrizeLabelId)
		{
			decimal coins = 0;
			// check PlayerProfile items
			var items = this.GetWinPrizeItemsInInventory(leaderboardPrizeLabelId);
			foreach (var item in items)
			{
				coins += GetCoinsFromInventoryItem(item);
				this.winPlace = item.GetDataValue<int>("place");
				this.winImageId = item.GetDataValue<string>("image_id");
			}

			return coins;
		}

		private List<InventoryItem> GetWinPrizeItemsInInventory(string leaderboardPrizeLabelId)
		{
			var items = new List<InventoryItem>();
			if (allItems != null && playerProfile != null)
			{
				// items with pLabelsLbrdWin label
				var lbItems = allItems.Where(it => it.Labels.Any(l => l.Id == leaderboardPrizeLabelId));

				// Inventory items with pLabelsLbrdWin label and same location                
				var collectin = playerProfile.Inventory.Where(
					inv => lbItems.Select(i => i.Id).Contains(inv.ItemId)
						&& (string.IsNullOrEmpty(this._locationId) || inv.GetDataValue<string>("locationId") == this._locationId));
				items = collectin.ToList();
			}
			return items;
		}
		#endregion

		#region Private Fields
		private void Update()
		{

		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns True/False if any leaderboard is previously received
		/// </summary>
		/// <returns></returns>
		public bool IsDefaultLeaderBoardAvailable
		{
			get
			{
				return this.leaderBoardsList != null && this.leaderBoardsList.Count > 0;
			}
		}

		public LeaderboardViewModel DefaultLeaderBoard
		{
			get
			{
				// The getter mutates the list: an empty Scores gets the user's own score added, so
				// it holds at least one entry from then on.
				if (IsDefaultLeaderBoardAvailable && leaderBoardsList[0].Scores.Count == 0)
				{
					leaderBoardsList[0].Scores.Add(leaderBoardsList[0].UserScore);
				}
				return IsDefaultLeaderBoardAvailable ? leaderBoardsList[0] : null;
			}
		}

		/// <summary>
		/// Defines if DerfaultLeaderboard EndDate for contest (to display countdown in UI)
		/// Returns default 0 if EndDate not setup
		/// </summary>
		public float DefaultLeaderBoardContestSecondsLeft
		{
			get
			{
				if (IsDefaultLeaderBoardAvailable && DefaultLeaderBoard.EndDate.HasValue)
				{
					// EndDate is compared in local time, and the seconds are truncated before the
					// 5-second gap: 90.7 seconds left gives 95.
					TimeSpan? ts = DefaultLeaderBoard.EndDate?.ToLocalTime() - System.DateTime.Now;
					if (ts != null)
					{
						return (int)ts.Value.TotalSeconds + 5; // +5 sec gap until next update
					}
				}
				return 0;
			}
		}

		public LeaderboardScoreViewModel GetDefultLeaderBoardUserByIndex(int index)
		{
			// With no leaderboard or an index past the end, a placeholder row with position 0 and
			// an empty name is returned.
			if(!IsDefaultLeaderBoardAvailable || index >= this.DefaultLeaderBoard.Scores.Count)
			{
				return new LeaderboardScoreViewModel
				{
					Position = 0,
					Score = 0,
					UserId = null,
					UserAvatar = null,
					UserName = string.Empty
				};
			}
			return this.DefaultLeaderBoard.Scores[index];
		}

		public LeaderboardPrize GetDefaultLeaderBoardPrizeByIndex(int index)
		{
			// A first prize with place 0 is treated as a fallback and moved to the end: with four
			// prizes, index 0 maps to Prizes[1], index 2 to Prizes[3], and index 3 or more to
			// Prizes[0]. Otherwise the index is used directly.
			if(DefaultLeaderBoard.Prizes[0].Place == 0)
			{
				if (index >= this.DefaultLeaderBoard.Prizes.Count -1)
				{
					return this.DefaultLeaderBoard.Prizes[0];
				} else
				{
					return this.DefaultLeaderBoard.Prizes[index + 1];
				}
			} else
			{
				return this.DefaultLeaderBoard.Prizes[index];
			}

		}

		public decimal GetDefaultLeaderBoardPrizeCoinsByIndex(int index)
		{
			var prize = GetDefaultLeaderBoardPrizeByIndex(index);
			return GetCoinsFromPrize(prize);
		}

		private decimal GetCoinsFromInventoryItem(InventoryItem inventoryItem)
		{
			if (inventoryItem != null)
			{
				var items = allItems.Where(it => it.Id == inventoryItem.ItemId);
				if (items.Any())
				{
					var item = items.First();
					// Each currency entry in the item's content is multiplied by the inventory
					// amount: 100 coins in content with amount 2 gives 200.
					var coins = item.Content.Where(it => it.ItemId == currencyId).Sum(it => it.Amount * inventoryItem.Amount);
					return coins;
				}
			}
			return 0;
		}

		private decimal GetCoinsFromPrize(LeaderboardPrize prize)
		{
			if (prize != null)
			{
				var items = allItems.Where(it => it.Id == prize.ItemId);
				if (items.ToArray().Length > 0)
				{
					var item = items.First();
					// Currency content is summed first, then multiplied by the prize amount: 50 +
					// 50 with amount 3 gives 300.
					var coins = item.Content.Where(it => it.ItemId == currencyId).Sum(it => it.Amount);
					return coins * prize.Amount;
				}
			}
			return 0;
		}

		public LeaderboardScoreViewModel DefaultLeaderBoardCurrentUserScores
		{
			get
			{
				return this.DefaultLeaderBoard.UserScore;
			}
		}

		public decimal WinPrizeCoins
		{
			get
			{
				return winPrizeCoins;
			}
		}

		public int WinPlace
		{
			get
			{
				return winPlace;
			}
		}

		public string WinImageId
		{
			get
			{
				return winImageId;
			}
		}

		public string CurrencyImageUrl
		{
			get
			{
				return this.currencyImageUrl;
			}
		}

		public string CurrencyImageId
		{
			get
			{
				return this.currencyImageId;
			}
		}
		#endregion

		public void CollectWinPrize()
		{
			this.applicationService.GetSettings((settings) =>
			{
				//free lunch winning check
				var winItems = this.GetWinPrizeItemsInInventory(settings.LeaderboardPrizeLabelId);
				foreach (var item in winItems)
				{
					Debug.Log("UseItem: " + item.ItemId);
					platformUserService.UseItem(item, (resp) =>
					{ this.PrizeUsed(this, System.EventArgs.Empty); });
				}
			});
		}
	}
}
