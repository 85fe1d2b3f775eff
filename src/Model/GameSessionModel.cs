/*
 * Holds session-wide state: the game state, a level-up flag, device orientation and GUI root size.
 * Game state and level-up are reactive properties exposed read-only and changed only through
 * methods that force notification, so subscribers fire even when a value repeats. Orientation and
 * GUI size instead raise ModelBase property-change notifications from their setters.
 */
using UnityEngine;
using UniRx;

namespace Model
{
	public class GameSessionModel : ModelBase
	{
		private DeviceOrientation deviceOrientation;
		private Vector2 guiRootRelativeSize;

		public ReactiveProperty<string> MyUser = new ReactiveProperty<string>();

		private readonly ReactiveProperty<EGameState> gameStateReactiveProperty =
			new ReactiveProperty<EGameState>();

		private readonly BoolReactiveProperty _levelUpReactiveProperty = new BoolReactiveProperty(false);
		private readonly BoolReactiveProperty _unlockedRingClimed = new BoolReactiveProperty(false);

		public IReadOnlyReactiveProperty<EGameState> GameState
		{
			get { return gameStateReactiveProperty; }
		}

		public void SetGameState(EGameState value)
		{
			// Forcing notification means that setting the current state again still reaches
			// subscribers.
			gameStateReactiveProperty.SetValueAndForceNotify(value);
		}

		public IReadOnlyReactiveProperty<bool> LevelUp
		{
			get
			{
				return _levelUpReactiveProperty;
			}
		}

		public void LevelUpReadyNotify()
		{
			_levelUpReactiveProperty.SetValueAndForceNotify(true);
		}

		public void NoLevelUpNotify()
		{
			_levelUpReactiveProperty.SetValueAndForceNotify(false);
		}

		public DeviceOrientation DeviceOrientation
		{
			get
			{
				return deviceOrientation;
			}
			set
			{
				deviceOrientation = value;
				OnPropertyChanged(ReflectionHelper.GetPropertyName(() => DeviceOrientation));
			}
		}
		
		public Vector2 GuiRootRelativeSize
		{
			get
			{
				return guiRootRelativeSize;
			}
			set
			{
				guiRootRelativeSize = value;
				OnPropertyChanged(ReflectionHelper.GetPropertyName(() => GuiRootRelativeSize));
			}
		} 

		public bool UserTriedQuitToLobby { get; set; }
		
		public IReadOnlyReactiveProperty<bool> UnlockedRingClimed
		{
			get
			{
				return _unlockedRingClimed;
			}
		}
		
		public void NotifyUnlockedRingClimed()
		{
		}
	}
}
