/*
 * Runs a slot-style wheel bonus game with a fixed number of pulls. Each pull picks a winning slot
 * by cumulative probability, passes it to the wheel animation, and schedules the handle sound, the
 * spin start and an audio fade. When the animation raises its finished event, the slot's amount is
 * added to the info data and progress is saved. After the arrow-and-bell win sequence, the button
 * is re-enabled, or, once no pulls remain, a win popup is shown and the finish is reported.
 * Progress is stored under the base class's save key, so an interrupted game can resume through
 * TryStartGameIfWeHaveSavedGame.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi.DTO.MiniGames;
using Zenject;
using Task = System.Threading.Tasks.Task;
using Assets.Platform.WebApi.Core;

namespace Assets.Platform.MiniGames.DantesSpinWheel.scripts
{
public class DantesSpinWheelGame : MiniGameBase<DantesSpinWheelInfoData>
{
	/// <summary>
	/// Pulls per game. It is read on every enable and every StartGame, so a change takes effect
	/// from the next game.
	/// </summary>
	public static int DefaultRaundsCount = 4;

	[SerializeField]
	private Button _button;

	[SerializeField]
	private GameObject _spinParticle;

	[SerializeField]
	private GameObject _winParticle;

	[SerializeField]
	private Image _arrowImgLeft;

	[SerializeField]
	private Image _arrowImgRight;

	[SerializeField]
	private Text[] _allTextOnWheel;

	[SerializeField]
	private AudioClip _handleSound;

	[SerializeField]
	private AudioClip _firstBell;

	[SerializeField]
	private AudioClip _secondBell;

	[Inject]
	private InGameSettingsModel _inGameSettings;

	[Inject]
	private BonusGamesModel _bonusGamesModel;

	[Inject]
	private PlatformMain _platformMain;

	private Animator _animator;
	private AudioSource _audioSource;
	private DantesWheelAnimation _whellAnimation;

	[Inject]
	private SimpleSoundHelper _simpleSoundHelper;

	private int _roundsLeft = 0;
	private int _selectedSlotIdex;

	/// <summary>
	/// Fallback slots used when no server settings are found. Their probabilities add up to 1 (0.3
	/// + 0.3 + 0.3 + 0.1), and a zero-probability slot can never be picked.
	/// </summary>
	private DantesSpinWheelSettings _settings = new DantesSpinWheelSettings
	{
		Enabled = true,
		UnlockLevel = 0,
		Slots = new[]
		{
			new SpinWheelSlot {ItemId = "coins", Amount = 1, Probability = 0f,},
			new SpinWheelSlot {ItemId = "coins", Amount = 22, Probability = .3f,},
			new SpinWheelSlot {ItemId = "coins", Amount = 333, Probability = 0.3f,},
			new SpinWheelSlot {ItemId = "coins", Amount = 4444, Probability = 0f,},
			new SpinWheelSlot {ItemId = "coins", Amount = 55555, Probability = 0f,},
			new SpinWheelSlot {ItemId = "coins", Amount = 666666, Probability = 0f},
			new SpinWheelSlot {ItemId = "coins", Amount = 7777777, Probability = 0.3f},
			new SpinWheelSlot {ItemId = "coins", Amount = 12345, Probability = 0f},
			new SpinWheelSlot {ItemId = "coins", Amount = 54321, Probability = 0f},
			new SpinWheelSlot {ItemId = "coins", Amount = 49843216, Probability = 0.1f},

			new SpinWheelSlot {ItemId = "coins", Amount = 11, Probability = 0f},
			new SpinWheelSlot {ItemId = "coins", Amount = 12, Probability = 0f},
			new SpinWheelSlot {ItemId = "coins", Amount = 13, Probability = 0f},
			new SpinWheelSlot {ItemId = "coins", Amount = 14, Probability = 0f},
			new SpinWheelSlot {ItemId = "coins", Amount = 15, Probability = 0f},
			new SpinWheelSlot {ItemId = "coins", Amount = 16, Probability = 0f},
		}
	};

	private void Awake()
	{
		_whellAnimation = GetComponent<DantesWheelAnimation>();
		_animator = GetComponent<Animator>();
		_audioSource = GetComponent<AudioSource>();

		// The audio source starts muted; OnPullClick fades it up and back down during each spin.
		_audioSource.volume = 0f;

		// Server slots replace the defaults only when the lookup succeeds with a non-null value.
		if (_bonusGamesModel.TryGetSettings<DantesSpinWheelSettings>("dantes_spin_wheel", out var settings))
		{
			if (settings != null)
			{
				_settings = settings;
				_whellAnimation.Init(_settings.Slots);
			}
		}
		else
		{
			Debug.LogWarning("Can't find DantesSpinWheelSettings!");
			_whellAnimation.Init(_settings.Slots);
		}
	}
	
	private void OnEnable()
	{
		_button.onClick.AddListener(OnPullClick);
		_whellAnimation.OnAnimationFinished += OnWheelStoped;
		_button.interactable = true;

		// Each enable starts a fresh game state. A saved game must be restored with
		// TryStartGameIfWeHaveSavedGame after this runs, or its rounds and coins are overwritten.
		_roundsLeft = DefaultRaundsCount;

		_infoData.SetValueAndForceNotify(new DantesSpinWheelInfoData { IsWon = false, CoinsWon = 0, MultiBonus = 1, RoundsLeft = _roundsLeft });
		NotifyAboutStart();
	}

	public override void StartGame(string ticketId)
	{
		base.StartGame(ticketId);
		// Writes a record with full rounds and no coins straight away, so the ticket can be
		// resumed even before the first pull.
		SaveProgress(DefaultRaundsCount,0);
	}

	private void OnDisable()
	{
		// Removes all listeners; OnEnable adds them again.
		_button.onClick.RemoveAllListeners();
		_whellAnimation.OnAnimationFinished -= OnWheelStoped;
		_audioSource.Stop();
	}

	private void OnPullClick()
	{
		_animator.SetTrigger("IsPlayHndleAnimation");
		_button.interactable = false;

		// Counted at the pull, before the spin ends; OnWheelStoped reads it to decide whether the
		// game is over.
		_roundsLeft--;

		// Timeline from the click: handle sound at 0.2 s, spin and particles at 1 s, audio fade-in
		// at 2 s and fade-out at 6 s, each fade lasting 0.5 s.
		Observable.Timer(TimeSpan.FromSeconds(0.2f)).Subscribe(_ =>
		{
			_simpleSoundHelper.PlayCustomSound(_handleSound, 1f);
		});
		Observable.Timer(TimeSpan.FromSeconds(2f)).Subscribe(_ =>
		{
			LeanTween.value(gameObject, (float val, float ratio) =>
			{
				_audioSource.volume = val;
			}
			, 0f, _inGameSettings.SoundVolume, 0.5f);
			
		});
		Observable.Timer(TimeSpan.FromSeconds(6f)).Subscribe(_ =>
		{
			LeanTween.value(gameObject, (float val, float ratio) =>
			{
				_audioSource.volume = val;
			}
			, _inGameSettings.SoundVolume, 0f, 0.5f);
		});		
		Observable.Timer(TimeSpan.FromSeconds(1f)).Subscribe(_ =>
		{
			_whellAnimation.PlayAnimation();
			_spinParticle.SetActive(true);
		});

		// rnd is one of 0.00 to 0.99 in steps of 0.01, and the first slot whose running sum
		// exceeds it wins. With the default slots, 0.45 passes the sums 0 and 0.3 and stops at 0.6
		// on slot 2 (333). A value of 0.95 runs on to slot 9, where the sum reaches 1.
		var rnd = UnityEngine.Random.Range(0, 100) / 100f;
		float sum = 0;

		_selectedSlotIdex = -1;
		
		for (var i = 0; i < _settings.Slots.Length; i++)
		{
			sum += _settings.Slots[i].Probability;
			if (rnd < sum)
			{
				_selectedSlotIdex = i;
				break;
			}
		}

		_whellAnimation.SetWinIndex(_selectedSlotIdex);

		// If the probabilities add up to no more than rnd, no slot is chosen and slot 0's amount
		// is paid.
		if (_selectedSlotIdex < 0)
		{
			Debug.LogWarning(
				"[SpinWheelSettings] Can't choose a Slot by probabilities. Probably sum of Probability doesn't equal 1?");
			_selectedSlotIdex = 0;	
		}

		Debug.Log(ExtHelpers.ToColorYellow("PRIZE SHOULD BE:"+_settings.Slots[_selectedSlotIdex].Amount+" selectedSlotIdex="+_selectedSlotIdex));
		
		// RoundsLeft is changed on the held object and then force-notified, because the reactive
		// property still holds that same object.
		_infoData.Value.RoundsLeft = _roundsLeft;
		_infoData.SetValueAndForceNotify(_infoData.Value);
	}

	private void OnWheelStoped()
	{
		_spinParticle.SetActive(false);
		
		// The win is added one second after the wheel stops, then saved with the rounds count
		// already reduced by the pull.
		Observable.Timer(TimeSpan.FromSeconds(1.0f)).Subscribe(_ =>
		{
			_infoData.Value.CoinsWon += _settings.Slots[_selectedSlotIdex].Amount;
			_infoData.SetValueAndForceNotify(_infoData.Value);
			SaveProgress(_roundsLeft,(long)_infoData.Value.CoinsWon);
		});
		
		_winParticle.SetActive(true);

		_animator.SetTrigger("IsPlayWinAnimation");

		// Runs when the win sequence ends. With pulls left it re-enables the button; otherwise,
		// after one more second, it shows the popup, whose callback marks the game won and raises
		// Finished.
		PlayWinAnimation(()=>
		{
			//if no aviable spin left then close popup info - you win
			if(_roundsLeft <= 0)
				Observable.Timer(TimeSpan.FromSeconds(1.0f)).Subscribe(_ =>
				{
					_winParticle.SetActive(false);
					_platformMain.ShowMiniGameWinLosePopup((long)_infoData.Value.CoinsWon, true,BonusData,_fbLinkName,_fbLinkdescription,_fbLinkCaption,() => 
					{
						_infoData.Value.IsWon = true;
						_infoData.SetValueAndForceNotify(_infoData.Value);
						NotifyAboutFinish();
					},"HOT PLAY",String.Empty);
				});
			else
				//allow spin
				_button.interactable = true;
		});
	}

	private void PlayWinAnimation(System.Action onComplete)
	{
		Observable.Timer(TimeSpan.FromSeconds(1.0f)).Subscribe(_ =>
		{
			// Three passes, each appending four 0.2 s arrow steps (fade in, hold, fade out, hold),
			// with bells scheduled 0.8 s apart. The first pass also enlarges the first wheel text
			// and dims the rest, and the last pass restores them.
			var sequence = DOTween.Sequence();

			for (int i = 0; i < 3; i++)
			{
				Observable.Timer(TimeSpan.FromSeconds(i*0.8f)).Subscribe(x =>
				{
					_simpleSoundHelper.PlayCustomSound(_secondBell, 1f);
				});
				
				sequence.Append(_arrowImgLeft.DOFade(1, 0.2f));
				sequence.Join(_arrowImgRight.DOFade(1, 0.2f));

				if(i == 0)
				{
					sequence.Join(_allTextOnWheel[0].rectTransform.DOScale(new Vector3(1.4f,1.4f,1.4f), 0.4f));

					for (int j = 1; j < _allTextOnWheel.Length; j++)
						sequence.Join(_allTextOnWheel[j].DOFade(0.4f, 0.4f));
				}

				sequence.Append(_arrowImgLeft.DOFade(1, 0.2f));
				sequence.Join(_arrowImgRight.DOFade(1, 0.2f));

				sequence.Append(_arrowImgLeft.DOFade(0, 0.2f));
				sequence.Join(_arrowImgRight.DOFade(0, 0.2f));

				sequence.Append(_arrowImgLeft.DOFade(0, 0.2f));
				sequence.Join(_arrowImgRight.DOFade(0, 0.2f));


				if(i == 2)
				{
					sequence.Join(_allTextOnWheel[0].rectTransform.DOScale(new Vector3(1f,1f,1f), 0.4f));

					for (int j = 1; j < _allTextOnWheel.Length; j++)
						sequence.Join(_allTextOnWheel[j].DOFade(1f, 0.4f));
				}

			}
			sequence.OnComplete(() =>
			{

				onComplete?.Invoke();


			});

		});

	}
	
	public bool TryStartGameIfWeHaveSavedGame()
	{
        var gameProgress = _bonusGamesModel.GetCustomSettings(_keyForGameSaveIdentification);
        DantesSpinWheelProgressData savedGame = null;
        if(gameProgress != null)
            savedGame = gameProgress.DantesSpinWheel;

        // A game resumes only if a record exists and still has rounds left; the saved ticket id
        // replaces the current one.
        if (savedGame != null && savedGame.RoundsLeft > 0)
        {
            _tickedId = savedGame.TicketId;
			SetCustomGameData(savedGame.RoundsLeft, savedGame.CoinsWon);
            return true;
		}

		return false;
	}

	/// <summary>
	/// Writes into _infoData.Value in place, so it relies on OnEnable having set that value first.
	/// </summary>
	private void SetCustomGameData(int progressRoundsLeft, long totalPrize)
	{
		_roundsLeft = progressRoundsLeft;
		_infoData.Value.CoinsWon =totalPrize;
		_infoData.Value.RoundsLeft = _roundsLeft;
		_infoData.SetValueAndForceNotify(_infoData.Value);
	}

	private void SaveProgress(int roundsLeft, long CoinsWon)
	{
        var gameProgress = _bonusGamesModel.GetCustomSettings(_keyForGameSaveIdentification);

        // A positive round count stores the record. Zero or less clears it and still saves, so a
        // finished game is not offered for resuming.
        if (roundsLeft > 0)
			gameProgress.DantesSpinWheel = new DantesSpinWheelProgressData
			{
				TicketId = _tickedId,
				RoundsLeft = roundsLeft,
				CoinsWon = CoinsWon
			};
		else
			gameProgress.DantesSpinWheel = null;

		_bonusGamesModel.SaveCustomSettings(_keyForGameSaveIdentification, gameProgress);
	}
}
}
