/*
 * Runs one Catch the Light session. A row of lamps lights up in turn, and the player presses stop
 * to catch the winning lamp. A catch moves the prize streak up and speeds the lamps; a miss moves
 * it down and costs one of the rounds. The game ends when the top prize is reached or the rounds
 * run out, and then a win/lose popup appears. After every press the index and rounds left are
 * saved through BonusGamesModel under the game's save key, together with the ticket id.
 * TryStartGameIfWeHaveSavedGame can then resume an unfinished game, while a finished game clears
 * its save so it is not resumed.
 */
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO.MiniGames;
using Assets.Scripts;
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    /// <summary>
    /// OnEnable fetches this AudioSource and uses it for the ambient loop and all one-shot effects.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class CatchTheLightGame : MiniGameBase<CatchTheLightInfoData>
    {
        [Inject]
        private PlatformMain platformMain;

        [Inject]
        private InGameSettingsModel inGameSettings;

        [Inject]
        private ReportingService reportingService;
        [Inject]
        protected BonusGamesModel _bonusGamesModel;

        [SerializeField] private LampsStreak lampsStreak;
        [SerializeField] private StopCustomButton stopButton;
        [SerializeField] private PrizesStreak prizesStreak;
        [SerializeField] private AudioClip shineAmbLoopAudioClip;
        [SerializeField] private AudioClip prizeWonAudioClip;
        [SerializeField] private AudioClip startButtonClickAudioClip;
        [SerializeField] private AudioClip LightBlinkNoHitAudioClip;
        private AudioSource audioSource;
        /// <summary>
        /// This mirrors the latest prize value and is pushed to the info data as CoinsWon after
        /// each press.
        /// </summary>
        private long totalPrize;
        /// <summary>
        /// Only misses decrement this; a catch keeps the count, and reaching the top prize sets it
        /// to 0.
        /// </summary>
        private int roundsLeft;
        /// <summary>
        /// Presses are acted on only while this is Started; finishing the game sets it to Finished.
        /// </summary>
        private CatchTheLightState catchTheLightState;
        private IDisposable _winningAnimationObserver;
        private IDisposable _sparksAnimationObserver;

        [SerializeField] private Image _animationBG;
        [SerializeField] private Image _animationDots;
        [SerializeField] private Image _animationSpark;


        /// <summary>
        /// The handler is attached once in Start rather than in OnEnable, so enabling the game
        /// again does not add a second subscription.
        /// </summary>
        private void Start()
        {
            stopButton.Click += StopButton_ClickEventHandler;
        }

        /// <summary>
        /// Every enable starts a fresh game: sound, streaks, round count and info data are all
        /// reset.
        /// </summary>
        private void OnEnable()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            // The ambient loop plays at a quarter of the sound setting; the start click below
            // plays at the full setting.
            audioSource.volume = inGameSettings.SoundVolume * 0.25f;
            audioSource.clip = shineAmbLoopAudioClip;
            audioSource.loop = true;
            audioSource.Play();
            audioSource.PlayOneShot(startButtonClickAudioClip, (float)inGameSettings.SoundVolume);
            catchTheLightState = CatchTheLightState.Started;
            prizesStreak.Init();
            prizesStreak.RemoveIddle();
            // Init switches the idle light on and StartRolling switches it off again, after
            // SetSpeed has applied the first streak speed.
            lampsStreak.Init();
            lampsStreak.SetSpeed(prizesStreak.CurrentSpeed);
            lampsStreak.StartRolling();
            totalPrize = 0;
            roundsLeft = CatchTheLightDefaultConfigs.RaundsCount;
            // A streak index of -1 means no prize step has been reached yet.
            _infoData.SetValueAndForceNotify(new CatchTheLightInfoData() { IsWon = false, CoinsWon = 0, CurrentStreakIndex = -1, MultiBonus = 1 , RoundsLeft = CatchTheLightDefaultConfigs.RaundsCount});
            NotifyAboutStart();
        }

        private void OnDisable()
        {
            audioSource.Stop();
            
        }

        /// <summary>
        /// The game is resumed only when saved progress exists with rounds left; SaveProgress
        /// removes it when rounds reach zero, so a finished game returns false.
        /// </summary>
        public bool TryStartGameIfWeHaveSavedGame()
        {
            BonusGameProgress gameProgress = _bonusGamesModel.GetCustomSettings(_keyForGameSaveIdentification);
            CatchTheLightProgressData progressData = null;

            if (gameProgress != null)
            {
                progressData = gameProgress.CatchTheLight;
            }

            if (progressData != null && progressData.RoundsLeft > 0)
            {
                // The saved ticket is restored so that later saves keep the ticket the game was
                // started with.
                _tickedId = progressData.TicketId;
                SetCustomGameState(progressData.CurrPrizeIndex, progressData.RoundsLeft);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The initial save uses index -1 and the full four rounds, so a restart before the first
        /// press still finds a game to resume.
        /// </summary>
        public override void StartGame(string ticketId)
        {
            base.StartGame(ticketId);
            // Saving that we started game and then we will comparing ticketId
            // and get rounds left 
            SaveProgress(-1, CatchTheLightDefaultConfigs.RaundsCount);
        }

        /// <summary>
        /// This is the restore path: it overwrites the state that OnEnable set, using saved values.
        /// </summary>
        public void SetCustomGameState(int prizeIndex, int roundsLft)
        {
            roundsLeft = roundsLft;
            prizesStreak.CurrentIndex = prizeIndex;
            // The running total is taken from the restored prize step, or 0 when no step is
            // current, such as index -1.
            totalPrize = prizesStreak.CurrentPrize != null ? (long) prizesStreak.CurrentPrize.Amount : 0;
            lampsStreak.SetSpeed(prizesStreak.CurrentSpeed);
            lampsStreak.StartRolling();
            catchTheLightState = CatchTheLightState.Started;
            // The existing info object is changed in place and then force-notified, so observers
            // see it even though the reference stays the same.
            _infoData.Value.CurrentStreakIndex = prizesStreak.CurrentIndex;
            _infoData.Value.CoinsWon = totalPrize;
            _infoData.Value.RoundsLeft = roundsLeft;
            _infoData.SetValueAndForceNotify(_infoData.Value);
            Debug.Log($"[CatchTheLightMain].SetCustomGameState prizeIndex={prizeIndex} roundsLft={roundsLft}");
        }

        /// <summary>
        /// The context menu entry lets the animation be played from the Inspector without playing
        /// the game.
        /// </summary>
        [ContextMenu("PlayWinAnimation")]
        public void PlayWinAnimation()
        {
            _winningAnimationObserver?.Dispose();
            _sparksAnimationObserver?.Dispose();
            
            // Rotation and alpha are reset first so that every play starts from the same hidden,
            // unrotated pose.
            _animationBG.transform.rotation = Quaternion.Euler(Vector3.zero);
            _animationSpark.transform.rotation = Quaternion.Euler(Vector3.zero);
            
            _animationBG.color = new Color(0.533f, 0.058f, 0.941f, 0);
            _animationDots.color = new Color(1, 1, 1, 0);
            _animationSpark.color = new Color(1,1,1, 0);
            
            // The background turns to -140 degrees and the spark to -108 degrees over the same 1.5
            // seconds.
            _animationBG.transform.DORotate(new Vector3(0, 0, -140), 1.5f);
            
            _animationBG.DOFade(1, 0.25f);
            _animationDots.DOFade(1, 0.25f);
            
            _animationSpark.DOFade(1, 0.15f);
            
            // Colour timeline: the background tints cyan over 0.25 s, turns green from 0.25 s and
            // white from 1.25 s; the spark fades out at 1 s, and the background and dots fade out
            // at 1.25 s.
            _animationBG.DOColor(new Color(0.05f, 1, 1), 0.25f);
            Observable.Timer(TimeSpan.FromSeconds(0.25)).First().Subscribe((_) =>
            {
                _animationBG.DOColor(new Color(0.254f, 0.666f, 0.247f), 0.25f);
            });
            
            Observable.Timer(TimeSpan.FromSeconds(1.25)).First().Subscribe((_) =>
            {
                _animationBG.DOColor(new Color(1, 1, 1), 0.25f);
            });
            
            Observable.Timer(TimeSpan.FromSeconds(1.25)).First().Subscribe((_) =>
            {
                _animationBG.DOFade(0, 0.25f);
                _animationDots.DOFade(0, 0.25f);
            });
            
            Observable.Timer(TimeSpan.FromSeconds(1)).First().Subscribe((_) =>
            {
                _animationSpark.DOFade(0, 0.25f);
            });
            
            _animationSpark.transform.DORotate(new Vector3(0, 0, -108), 1.5f);
            
            
        }
        
        /// <summary>
        /// A press is handled only while the game is Started and rounds remain; otherwise it is
        /// just logged.
        /// </summary>
        private void StopButton_ClickEventHandler(object sender, EventArgs e)
        {
            if (catchTheLightState == CatchTheLightState.Started)
            {
                if (roundsLeft > 0)
                {
                    // CatchTheLight also returns false when pressed during the one-second pause
                    // after a catch, so such a press goes down the miss branch and uses a round.
                    bool result = lampsStreak.CatchTheLight();
                    Debug.Log("Try catchTheLight! result=" + result);
                    long prizeValue = 0;
                    if (result)
                    {
                        audioSource.PlayOneShot(prizeWonAudioClip, (float)inGameSettings.SoundVolume);
                        prizeValue = prizesStreak.IncAndGetPrize();
                        PlayWinAnimation();
                        // When no step remains above the one just reached, the game is won
                        // outright, with the prize of that top step.
                        if (!prizesStreak.IsNextPrizeAvailable())
                        {
                            Debug.Log("YOU WIN!".ToColorWhite());
                            lampsStreak.StopRolling();
                            roundsLeft = 0;
                            catchTheLightState = CatchTheLightState.Finished;

                            // The info data is updated and NotifyAboutFinish is called only from
                            // this popup callback, after the player closes the popup.
                            platformMain.ShowMiniGameWinLosePopup(prizeValue, true, BonusData, _fbLinkName, _fbLinkdescription, _fbLinkCaption, () =>
                            {
                                _infoData.Value.CurrentStreakIndex = prizesStreak.CurrentIndex;
                                _infoData.Value.RoundsLeft = roundsLeft;
                                _infoData.Value.CoinsWon = prizeValue;
                                _infoData.Value.IsWon = true;
                                _infoData.SetValueAndForceNotify(_infoData.Value);
                                SaveProgress(_infoData.Value.CurrentStreakIndex, _infoData.Value.RoundsLeft);
                                NotifyAboutFinish();
                            },"GROOVY", string.Empty);
                        }
                    }
                    else
                    {
                        //Make low pith sound at a time light pass nothing point.
                        audioSource.PlayOneShot(LightBlinkNoHitAudioClip, (float)inGameSettings.SoundVolume);
                        // Speed and amount are read before DecAndGetPrize so that the miss report
                        // records the step that was missed, not the lower one.
                        float speed = prizesStreak.CurrentSpeed;
                        decimal amount = prizesStreak.CurrentPrize != null ? prizesStreak.CurrentPrize.Amount : 0;
                        prizeValue = prizesStreak.DecAndGetPrize();
                        reportingService.Report("catchthelight/miss", new { amount, roundsLeft, speed });
                        roundsLeft--;
                        if (roundsLeft <= 0)
                        {
                            // Ending with a prize above zero still counts as a win, at whatever
                            // step the streak has fallen to.
                            bool isWon = prizeValue > 0;
                            if (isWon)
                            {
                                Debug.Log(("YOU WIN ONLY: " + prizeValue).ToColorWhite());
                            }
                            else
                            {
                                // A loss pays the lowest prize multiplied by LoseMultiplayer; for
                                // example, a lowest amount of 10000 gives 5000.
                                prizeValue = Convert.ToInt64(prizesStreak.LowerPrize.Amount * LoseMultiplayer);
                                Debug.Log("YOU LOSE!".ToColorWhite());
                            }
                            lampsStreak.StopRolling();
                            roundsLeft = 0;
                            catchTheLightState = CatchTheLightState.Finished;
                            
                            
                            platformMain.ShowMiniGameWinLosePopup(prizeValue, isWon, BonusData, _fbLinkName, _fbLinkdescription, _fbLinkCaption, () =>
                            {
                                _infoData.Value.CurrentStreakIndex = prizesStreak.CurrentIndex;
                                _infoData.Value.RoundsLeft = roundsLeft;
                                _infoData.Value.CoinsWon = prizeValue;
                                _infoData.Value.IsWon = isWon;
                                // On a loss the multi-bonus is set back to 1; a win keeps the
                                // current value.
                                _infoData.Value.MultiBonus = isWon ? _infoData.Value.MultiBonus : 1;
                                _infoData.SetValueAndForceNotify(_infoData.Value);
                                SaveProgress(_infoData.Value.CurrentStreakIndex, _infoData.Value.RoundsLeft);
                                NotifyAboutFinish();
                            },"GROOVY", string.Empty);
                        }
                    }
                    // This runs straight after every press, including the final one, before the
                    // popup closes; with rounds at 0 the SaveProgress below already clears the
                    // saved game.
                    totalPrize = prizeValue;
                    lampsStreak.SetSpeed(prizesStreak.CurrentSpeed);
                   _infoData.Value.CurrentStreakIndex = prizesStreak.CurrentIndex;
                   _infoData.Value.RoundsLeft = roundsLeft;
                   _infoData.Value.CoinsWon = totalPrize;
                   _infoData.SetValueAndForceNotify(_infoData.Value);
                   SaveProgress(_infoData.Value.CurrentStreakIndex, _infoData.Value.RoundsLeft);
                }
                else
                {
                    Debug.Log("YOU DON'T HAVE ANY ROUNDS!!!!".ToColorRed());
                }
            }
            else
            {
                Debug.Log("Game already finished! this.CatchTheLightState=" + this.catchTheLightState);
            }
        }
        
        // Saving current state.
        private void SaveProgress(int currentIndex, int roundsLeft)
        {
            // The progress entry comes from GetCustomSettings, which creates it when missing for a
            // non-empty save key.
            BonusGameProgress gameProgress = _bonusGamesModel.GetCustomSettings(_keyForGameSaveIdentification);
            // Only a game with rounds left keeps a snapshot; writing null otherwise stops
            // TryStartGameIfWeHaveSavedGame from resuming it.
            if (roundsLeft > 0)
            {
                gameProgress.CatchTheLight = new CatchTheLightProgressData()
                {
                    TicketId = _tickedId,
                    CurrPrizeIndex = currentIndex,
                    RoundsLeft = roundsLeft,
                };
            }
            else
            {
                gameProgress.CatchTheLight = null;
            }
            
            // Saving writes every location's progress back to the user profile service, not just
            // this game's entry.
            _bonusGamesModel.SaveCustomSettings(_keyForGameSaveIdentification, gameProgress);
        }
        
        /// <summary>
        /// This is the fraction of the lowest prize paid when the game ends in a loss.
        /// </summary>
        private static readonly decimal LoseMultiplayer = 0.5M;
    }
}
