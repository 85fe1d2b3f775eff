/*
 * Runs a four-round prize wheel mini game. Each button press draws a slot by weighted random
 * choice and starts the handle, sound and wheel animation on staggered timers. When WheelAnimation
 * reports the wheel has stopped, the slot's amount is added to the shared info data and the
 * progress is saved. After the last round the win popup is shown through PlatformMain, and closing
 * it marks the game won and notifies finish. Slots come from BonusGamesModel under "spin_wheel",
 * with the built-in table as a fallback. Rounds left, coins and _tickedId are stored so
 * TryStartGameIfWeHaveSavedGame can resume an unfinished game.
 */
using System;
using System.Linq;
using Assets.Platform.Common;
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.MiniGames.WinLosePopup.Scripts;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO.MiniGames;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.MiniGames.SpinWheel.scripts
{
  [RequireComponent(typeof(Animator))]
  [RequireComponent(typeof(AudioSource))]
  public class SpinWheelGame : MiniGameBase<SpinWheelInfoData>
  {
    /// <summary>
    /// Rounds per game; OnEnable and StartGame start from this count, and each pull decrements
    /// _roundsLeft from it.
    /// </summary>
    public static int DefaultRaundsCount = 4;

    [SerializeField] private Button _button;

    [SerializeField] private GameObject _leafsParticle;

    [SerializeField] private Image _arrowImgLeft;
    [SerializeField] private Image _arrowImgRight;
    [SerializeField] private Text[] _allTextOnWheel;

    [SerializeField] private AudioClip _handleSound;
    [SerializeField] private AudioClip _firstBell;
    [SerializeField] private AudioClip _secondBell;

    private Animator _animator;
    private AudioSource _audioSource;
    private WheelAnimation _whellAnimation;

    [Inject] private InGameSettingsModel _inGameSettings;
    [Inject] private BonusGamesModel _bonusGamesModel;
    [Inject] private PlatformMain _platformMain;
    [Inject] private SimpleSoundHelper _simpleSoundHelper;

    private int _roundsLeft;
    private int _selectedSlotIdex;
    /// <summary>
    /// Fallback slot table used when no "spin_wheel" settings are found. Probabilities are read
    /// cumulatively in table order, so only the nonzero entries can ever be drawn: slots 1, 2, 6
    /// and 9, which sum to 1.
    /// </summary>
    private SpinWheelSettings _settings = new SpinWheelSettings()
    {
        Enabled = true,
        UnlockLevel = 0,
        Slots = new SpinWheelSlot[]
        {
            new SpinWheelSlot() { ItemId = "coins", Amount = 1, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 22m, Probability = 0.3f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 333, Probability = 0.3f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 4444, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 55555, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 666666, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 7777777, Probability = 0.3f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 12345, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 54321, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 49843216, Probability = 0.1f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 11, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 12, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 13, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 14, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 15, Probability = 0f },
            new SpinWheelSlot() { ItemId = "coins", Amount = 16, Probability = 0f }
        }
    };

    private void Awake() {
      _whellAnimation = GetComponent<WheelAnimation>();
      _animator = GetComponent<Animator>();
      _audioSource = GetComponent<AudioSource>();
      // Starts silent; OnPullClick fades the volume up to the settings volume and back down around
      // each spin.
      _audioSource.volume = 0;

      // Init fills the wheel labels from the slot amounts. A lookup that succeeds with a null
      // result keeps the default table and does not touch the labels.
      if (_bonusGamesModel.TryGetSettings<SpinWheelSettings>("spin_wheel", out SpinWheelSettings setting)) {
        if (setting != null) {
          _settings = setting;
          _whellAnimation.Init(_settings.Slots);
        }
      }
      else {
        Debug.LogWarning("Can't find SpinWheelSettings!");
        _whellAnimation.Init(_settings.Slots);
      }
    }

    private void OnEnable() {
      _button.onClick.AddListener(OnPullClick);
      _whellAnimation.OnAnimationFinished += OnWheelStoped;
      _button.interactable = true;
      // Every enable starts fresh with full rounds and zero coins before announcing the start.
      _roundsLeft = DefaultRaundsCount;
      _infoData.SetValueAndForceNotify(new SpinWheelInfoData {IsWon = false, CoinsWon = 0, MultiBonus = 1, RoundsLeft = _roundsLeft});
      NotifyAboutStart();
    }

    public override void StartGame(string ticketId) {
      base.StartGame(ticketId);
      // Stores the starting state so TryStartGameIfWeHaveSavedGame can find it if the game is left
      // part way through.
      SaveProgress(DefaultRaundsCount, 0);
    }

    private void OnDisable() {
      // RemoveAllListeners also clears any listeners added elsewhere; OnEnable adds OnPullClick
      // again.
      _button.onClick.RemoveAllListeners();
      _whellAnimation.OnAnimationFinished -= OnWheelStoped;
      _audioSource.Stop();
    }

    private void OnPullClick() {
      _animator.SetTrigger("IsPlayHndleAnimation");
      // The button stays disabled until the win animation in OnWheelStoped finishes with rounds
      // remaining, so a round can't be pulled twice.
      _button.interactable = false;
      _roundsLeft--;

      // Timeline after the pull: handle sound at 0.2 s, wheel spin and leaf particles at 1 s, a
      // 0.5 s audio fade-in at 2 s and a fade-out at 6 s.
      Observable.Timer(TimeSpan.FromSeconds(0.2f)).Subscribe(_ => {
        _simpleSoundHelper.PlayCustomSound(_handleSound, 1f);
      });

      Observable.Timer(TimeSpan.FromSeconds(2f)).Subscribe(_ => {
        LeanTween.value(this.gameObject, (val, ratio) => { _audioSource.volume = val; }, 0, _inGameSettings.SoundVolume, 0.5f);
      });

      Observable.Timer(TimeSpan.FromSeconds(6f)).Subscribe(_ => {
        LeanTween.value(this.gameObject, (val, ratio) => { _audioSource.volume = val; }, _inGameSettings.SoundVolume, 0, 0.5f);
      });

      Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => {
        _whellAnimation.PlayAnimation();
        _leafsParticle.SetActive(true);
      });

      // Draws a value from 0.00 to 0.99 in steps of 0.01 and picks the first slot whose running
      // probability sum exceeds it. With the default table, a draw of 0.45 passes slot 1 (sum 0.3)
      // and stops at slot 2 (sum 0.6), while 0.95 lands on slot 9 (sum 1.0). Zero-probability
      // slots never win because the sum does not grow past the draw there.
      float rndNumberByProbability = UnityEngine.Random.Range(0, 100) / 100f;
      float probabilitySum = 0;
      _selectedSlotIdex = -1;
      for (int i = 0; i < _settings.Slots.Length; i++) {
        probabilitySum += _settings.Slots[i].Probability;
        if (rndNumberByProbability < probabilitySum) {
          _selectedSlotIdex = i;
          break;
        }
      }

      // The wheel gets the index before the one-second spin timer fires, so the label reorder at
      // the end of the fast spin uses this round's draw.
      _whellAnimation.SetWinIndex(_selectedSlotIdex);
      // No slot is found when the probabilities sum to no more than the draw; the prize then comes
      // from slot 0.
      if (_selectedSlotIdex < 0) {
        Debug.LogWarning($"[SpinWheelSettings] Can't choose a Slot by probabilities. Probably sum of Probability doesn't equal 1?");
        _selectedSlotIdex = 0;
      }

      Debug.Log($"PRIZE SHOULD BE:{_settings.Slots[_selectedSlotIdex].Amount} selectedSlotIdex={_selectedSlotIdex}".ToColorYellow());
      // The info data is changed in place, so SetValueAndForceNotify is what pushes the change to
      // subscribers even though the reference stays the same.
      _infoData.Value.RoundsLeft = _roundsLeft;
      _infoData.SetValueAndForceNotify(_infoData.Value);
    }

    /// <summary>
    /// Raised by WheelAnimation about one second after the wheel settles.
    /// </summary>
    private void OnWheelStoped() {
      _leafsParticle.SetActive(false);

      // The prize is credited and saved 1 s after the stop, while PlayWinAnimation runs alongside.
      // On the last round _roundsLeft is 0, so SaveProgress clears the stored game instead of
      // saving it.
      Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => {
        _infoData.Value.CoinsWon += _settings.Slots[_selectedSlotIdex].Amount;
        _infoData.SetValueAndForceNotify(_infoData.Value);
        SaveProgress(_roundsLeft, (long)_infoData.Value.CoinsWon);
      });

      PlayWinAnimation(() => {
        // After the final round the popup appears 1 s after the win animation ends; its close
        // callback sets IsWon and reports the finish.
        if (_roundsLeft <= 0) {
          Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe( _ => {
            _platformMain.ShowMiniGameWinLosePopup((long)_infoData.Value.CoinsWon, true, BonusData, _fbLinkName, _fbLinkdescription, _fbLinkCaption,
                () => {
                  _infoData.Value.IsWon = true;
                  _infoData.SetValueAndForceNotify(_infoData.Value);
                  NotifyAboutFinish();
                }, titleWin: "A-MAZE-ING");
          });
        } else {
          _button.interactable = true;
        }
      });
    }

    /// <summary>
    /// Starts a DOTween sequence 1 s after the call. The sequence blinks the side arrows dark and
    /// bright three times while enlarging label 0 and dimming the other labels. It then restores
    /// the labels and calls onComplete when the sequence ends.
    /// </summary>
    private void PlayWinAnimation(Action onComplete) {
      Color colorDark = new Color(0.14f, 0.07f, 0);
      Color colorBright = new Color(1, 1, 1);

      Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => {
        Sequence seq = DOTween.Sequence();

        // Each pass appends four 0.2 s arrow steps. Join runs the label tweens alongside the first
        // step of pass 0 and the last step of pass 2, which stretches those steps to 0.4 s. A bell
        // rings at 0.8, 1.6 and 2.4 s.
        for (int i = 0; i < 3; i++) {
          int j = i;
          Observable.Timer(TimeSpan.FromSeconds((j + 1) * 0.8f)).Subscribe( x => {
            _simpleSoundHelper.PlayCustomSound(_secondBell, 1f);
          });
          seq.Append(_arrowImgLeft.DOColor(colorDark, 0.2f));
          seq.Join(_arrowImgRight.DOColor(colorDark, 0.2f));

          if (j == 0) {
            seq.Join(_allTextOnWheel[0].rectTransform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), 0.4f));
            for (int k = 1; k < _allTextOnWheel.Length; k++) {
              seq.Join(_allTextOnWheel[k].DOFade(0.4f, 0.4f));
            }
          }

          seq.Append(_arrowImgLeft.DOColor(colorDark, 0.2f));
          seq.Join(_arrowImgRight.DOColor(colorDark, 0.2f));
          seq.Append(_arrowImgLeft.DOColor(colorBright, 0.2f));
          seq.Join(_arrowImgRight.DOColor(colorBright, 0.2f));

          seq.Append(_arrowImgLeft.DOColor(colorBright, 0.2f));
          seq.Join(_arrowImgRight.DOColor(colorBright, 0.2f));

          if (j == 2) {
            seq.Join(_allTextOnWheel[0].rectTransform.DOScale(new Vector3(1, 1, 1), 0.4f));
            for (int k = 1; k < _allTextOnWheel.Length; k++) {
              seq.Join(_allTextOnWheel[k].DOFade(1, 0.4f));
            }
          }
        }
        
        seq.OnComplete(() => {
          onComplete?.Invoke();
        });
      });
    }

    /// <summary>
    /// Restores rounds and coins from saved progress and adopts its _tickedId when a game with
    /// rounds remaining exists. Returns false when nothing is saved or no rounds are left.
    /// </summary>
    public bool TryStartGameIfWeHaveSavedGame()
    {
      var savedState = _bonusGamesModel.GetCustomSettings(_keyForGameSaveIdentification);
      SpinWheelProgressData progressData = null;
      if (savedState != null)
      {
        progressData = savedState.SpinWheel;
      }

      if (progressData != null && progressData.RoundsLeft > 0)
      {
        _tickedId = progressData.TicketId;
        SetCustomGameData(progressData.RoundsLeft, progressData.CoinsWon);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Overwrites the live round count and coin total and notifies subscribers, keeping RoundsLeft
    /// in the info data equal to _roundsLeft.
    /// </summary>
    private void SetCustomGameData(int progressRoundsLeft, long totalPrize)
    {
      _roundsLeft = progressRoundsLeft;
      _infoData.Value.CoinsWon = totalPrize;
      _infoData.Value.RoundsLeft = _roundsLeft;
      _infoData.SetValueAndForceNotify(_infoData.Value);
    }

    /// <summary>
    /// Reads the whole custom settings record, sets or clears its SpinWheel entry and writes the
    /// record back. Zero or fewer rounds removes the entry, so a finished game is not offered for
    /// resume.
    /// </summary>
    private void SaveProgress(int roundsLeft, long CoinsWon)
    {
      var saveData = _bonusGamesModel.GetCustomSettings(_keyForGameSaveIdentification);
      if (roundsLeft > 0)
      {
        saveData.SpinWheel = new SpinWheelProgressData
        {
          TicketId = _tickedId,
          RoundsLeft = roundsLeft,
          CoinsWon = CoinsWon
        };
      }
      else
      {
        saveData.SpinWheel = null;
      }
    
      _bonusGamesModel.SaveCustomSettings(_keyForGameSaveIdentification, saveData);
    }
  }

  /// <summary>
  /// Adds no fields; the wheel uses IsWon, CoinsWon, MultiBonus and RoundsLeft from the base data.
  /// </summary>
  public class SpinWheelInfoData : MiniGamesInfoData
  {
  }
}
