/*
 * Holds multiplayer session data: the current user, the multiplayer state, the match id and the
 * location. Observables for the winner, game finish, stuck users, finish time and match results
 * are assigned from outside through public setters. Setting MultiplayerState raises a
 * property-change notification and also force-notifies a reactive property, so
 * MultiplayerStateObservable subscribers receive every assignment, including repeats.
 */
using System;
using UnityEngine;
using UniRx;

namespace Model
{
	public class MultiplayerModel : ModelBase
	{
		private IMultiplayerUserProvider myUser;
		
		public IObservable<EMultiplayerState> MultiplayerStateObservable
		{
			get
			{
				// AsObservable hides the reactive property, so subscribers cannot set it. As a
				// UniRx ReactiveProperty, it also gives a new subscriber the current value.
				return multiplayerStateReactiveProperty.AsObservable();
			}
		}
		
		public IMultiplayerUserProvider MyUser
		{
			get
			{
				return this.myUser;
			}
			set
			{
				myUser = value;
				base.OnPropertyChanged(ReflectionHelper.GetPropertyName(() => this.MyUser));
			}
		}
		
		private EMultiplayerState state;

		public EMultiplayerState MultiplayerState
		{
			get
			{
				return this.state;
			}
			set
			{
				state = value;
				base.OnPropertyChanged(ReflectionHelper.GetPropertyName(() => this.MultiplayerState));
				multiplayerStateReactiveProperty.SetValueAndForceNotify(value);
			}
		}		
		
		/// <summary>
		/// The field initializer runs before any constructor body, so the property exists before
		/// the first MultiplayerState assignment.
		/// </summary>
		private ReactiveProperty<EMultiplayerState> multiplayerStateReactiveProperty = new ReactiveProperty<EMultiplayerState>();

		public IReadOnlyReactiveProperty<string> WinnerObserver { get; set; }
		
		public IReadOnlyReactiveProperty<string> GameFinishObserver { get; set; }

		public IObservable<string> UserStartFinishTimerObserver { get; set; }

		public IReadOnlyReactiveProperty<string> UserStuckObserver { get; set; }

		public IReadOnlyReactiveProperty<DateTime> FinishTimeObserver { get; set; }
		
		public IObservable<Tuple<string, Assets.Scripts.WebApi.FinishMatchResult>> MatchCompletedObserver { get; set; }

		public string CurrentMatchId { get; set; }
		
		private readonly ReactiveProperty<Assets.Scripts.Models.Lobby.LocationItemInfo> locationInfoReactiveProperty =
			new ReactiveProperty<Assets.Scripts.Models.Lobby.LocationItemInfo>();

		public IReadOnlyReactiveProperty<Assets.Scripts.Models.Lobby.LocationItemInfo> LocationInfo{
			get { return locationInfoReactiveProperty; }
		}

		public void SetLocationInfo(Assets.Scripts.Models.Lobby.LocationItemInfo location)
		{
			// Forcing notification means that selecting the same location again is still
			// broadcast.
			locationInfoReactiveProperty.SetValueAndForceNotify(location);
		}
	}
}
