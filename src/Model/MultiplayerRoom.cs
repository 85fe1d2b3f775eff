/*
 * Tracks the players in a match and chooses the winner. EndGame records each finishing player.
 * When every user has ended, or the reason is BoardCompleted, the winner is picked at once.
 * Otherwise a coroutine on the core context waits until a deadline and then picks the winner, and
 * the deadline restarts with each later ending. Events announce stuck players, individual endings,
 * the start of the deadline and the final winner.
 */
using System;
using System.Collections;
using Core;
using Controller;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Model
{
	public class MultiplayerRoom
	{
		public delegate void UserStartFinishTimeEventDelegate(IMultiplayerUserProvider player, DateTime timerFinish);
		public delegate void GameFinishedEventDelegate(IMultiplayerUserProvider winner);
		
		public event Action<IMultiplayerUserProvider> UserStuckEvent;
		public event Action<IMultiplayerUserProvider> UserEndGameEvent;
		public event UserStartFinishTimeEventDelegate UserStartFinishTimeEvent;
		public event GameFinishedEventDelegate GameFinishedEvent;
		
		public IMultiplayerUserProvider Winner { get; private set; }

		public DateTime FinishTime { get; private set; }
		
		public Func<IMultiplayerUserProvider, IGameRulesProvider> gameRulesConstructor;
		public StartDeskInfo startDesk;
		
		private readonly ICoreContext coreContext;
		private UnityEngine.Coroutine finishJob;
		
		public string RoomId { get; set; }
		
		private readonly List<IMultiplayerUserProvider> ended = new List<IMultiplayerUserProvider>();
		private readonly ReactiveCollection<IMultiplayerUserProvider> users = new ReactiveCollection<IMultiplayerUserProvider>();
		/// <summary>
		/// Returns a new array copy on each access.
		/// </summary>
		public IMultiplayerUserProvider[] Users { get { return users.ToArray(); } }
		
		public MultiplayerRoom(string roomId, ICoreProvider core)
		{
			RoomId = roomId;
			coreContext = core.Context;
		}
		
		public void OnUserStuck(IMultiplayerUserProvider player)
		{
			var handler = UserStuckEvent;
			if (handler != null)
			{
				handler(player);
			}
		}
		
		public void EndGame(IMultiplayerUserProvider player, TimeSpan waitDuration, WinType reason)
		{
			var handler = UserEndGameEvent;
			if (handler != null)
			{
				handler(player);
			}

			// A repeated ending by the same player is ignored, so the count below counts distinct
			// players.
			if (!ended.Contains(player))
			{
				ended.Add(player);
			}

			// With three users, two ended and a reason other than BoardCompleted, the else branch
			// runs and the room waits. When the third user ends, FindWinner runs immediately.
			if (ended.Count == Users.Length || reason == WinType.BoardCompleted)
			{
				FindWinner();
			}
			else
			{
				// Each new ending moves the deadline to now plus waitDuration and stops the
				// previous coroutine, so only one timer is ever pending.
				FinishTime = DateTime.UtcNow + waitDuration;
				if (UserStartFinishTimeEvent != null)
				{
					UserStartFinishTimeEvent(player, FinishTime);
				}
				
				if (finishJob != null)
				{
					coreContext.StopCoroutine(finishJob);
				}
				
				finishJob = coreContext.StartCoroutine(FinishGameJob(FinishTime));
			}
		}

		private IEnumerator FinishGameJob(DateTime finishTime)
		{
			// WaitWhile re-checks the UTC clock every frame until the deadline passes.
			yield return new WaitWhile(()=>DateTime.UtcNow < finishTime);
			
			finishJob = null;
			FindWinner();
		}

		private void FindWinner()
		{
			// The first user with a completed board wins. With none completed, the winner is the
			// first user holding the top score: scores 40, 70 and 70 pick the second user.
			var completedUsers = Users.Where(u=>u.BoardComleted).ToArray();
			Winner = Users.FirstOrDefault(u => u.BoardComleted);
			if (Winner == null)
			{
				var maxScore = Users.Max(u => u.Desk.ScoreObserver.Value);
				Winner = completedUsers.Count() == 1 ? 
					completedUsers.First() : 
					Users.First(u => u.Desk.ScoreObserver.Value == maxScore);
			}
			
			// Stops any pending timer when the winner is chosen directly, so the coroutine cannot
			// call FindWinner a second time.
			if (finishJob != null)
			{
				coreContext.StopCoroutine(finishJob);
			}
			
			finishJob = null;

			if (GameFinishedEvent != null)
			{
				GameFinishedEvent(Winner);
			}
		}
		
		public bool IsEndedGame(IMultiplayerUserProvider user)
		{
			return ended.Contains(user);
		}
		
		/// <summary>
		/// Appends to the existing users rather than replacing them.
		/// </summary>
		public void SetUsers(IMultiplayerUserProvider[] roomUsers)
		{
			foreach (var user in roomUsers)
			{
				users.Add(user);
			}
		}
	}
}
