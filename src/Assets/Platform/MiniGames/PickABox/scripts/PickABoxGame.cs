/*
 * Runs a round-based bonus game in which a selector sweeps over one line of ice cubes until the
 * stop button is pressed; a prize is then drawn from that line's weighted box settings and
 * revealed. Awake loads the settings and collects the lines, and OnEnable resets all state. Begin
 * either plays the intro or redraws the lines already finished in a saved game, then hands off to
 * PlayNextLine and PlayLine. OnStopClicked records the pick and every prize of the line, publishes
 * them through _infoData and saves progress, so TryStartGameIfWeHaveSavedGame and
 * SetCustomGameData can resume an interrupted game. Pending timers and the sweep tween are tracked
 * so they can be cancelled when a pick is made or the object is destroyed.
 */
using System;
using System.Collections.Generic;
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.MiniGames.PickTheBox.scripts;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO.MiniGames;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

// ReSharper disable once CheckNamespace
namespace Assets.Platform.MiniGames.PickABox.scripts
{
    /// <summary>
    /// OnDisable stops this source through the lazily cached AudioSource property.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class PickABoxGame : MiniGameBase<PickABoxInfoData>
    {

        /// <summary>
        /// Rounds per game; SetCustomGameData also derives the line to resume from it as
        /// DefaultRaundsCount - roundsLeft - 1.
        /// </summary>
        public static int DefaultRaundsCount = 4;

        [SerializeField]
        protected IceCube[] _line1;
        [SerializeField]
        protected IceCube[] _line2;
        [SerializeField]
        protected IceCube[] _line3;
        [SerializeField]
        protected IceCube[] _line4;
        /// <summary>
        /// Image that sweeps over the active line and marks the cube that is picked.
        /// </summary>
        [SerializeField]
        protected Image _crystalSelector;
        /// <summary>
        /// Made interactable once a line's sweep starts; a click ends the round in OnStopClicked.
        /// </summary>
        [SerializeField]
        protected Button _stopButton;
        [SerializeField]
        protected ParticleSystem _openBoxParticle;
        [SerializeField]
        protected AudioClip _reveal;
        [SerializeField]
        protected AudioClip _drop;

        [Inject]
        protected PlatformMain _platformMain;
        [Inject]
        protected InGameSettingsModel _inGameSettings;
        [Inject]
        protected SimpleSoundHelper _simpleSoundHelper;
        [Inject]
        protected BonusGamesModel _bonusGamesModel;

        /// <summary>
        /// Colors for prizes on cubes that were not picked; the marked pair below goes to the
        /// picked cube, and SetPrize receives both pairs together with the picked flag.
        /// </summary>
        [SerializeField]
        protected Color textColor = new Color(0, 0.15f, 0.26f, 1);
        [SerializeField]
        protected Color outlineColor = new Color(1, 1, 1, 1);
        [SerializeField]
        protected Color markedTextColor = new Color(1, 0.96f, 0.34f, 1);
        [SerializeField]
        protected Color markedOutlineColor = new Color(0.98f, 0.72f, 0.14f, 1);

        /// <summary>
        /// Cube lines indexed by the line number held in _currSelectedLine.
        /// </summary>
        protected List<IceCube[]> _lines = new List<IceCube[]>();
        /// <summary>
        /// Looping selector sweep of the active line; it is killed when a pick is made and on
        /// destroy.
        /// </summary>
        protected Sequence _currLineSequence;
        /// <summary>
        /// -1 means no line has been played. PlayNextLine increments it before playing, so the
        /// first line is 0, and Begin treats a value of 0 or more as a resumed game.
        /// </summary>
        protected int _currSelectedLine = -1;
        /// <summary>
        /// Changed by SetSelectedBox while the selector sweeps; its value at the moment of the stop
        /// click is the picked cube.
        /// </summary>
        protected int _currSelectedBoxIndex;
        protected long _totalPrize;
        /// <summary>
        /// Position of the picked cube in each completed line, one entry per round.
        /// </summary>
        protected List<long> _choiceHistory = new List<long>();
        /// <summary>
        /// Prize of every cube in the completed lines, flattened line by line in cube order, so a
        /// cube's entry is at line * cubesPerLine + index.
        /// </summary>
        protected List<long> _linesHistory = new List<long>();
        protected AudioSource _audioSource;
        protected int _roundsLeft;
        protected bool _isStarted;
        /// <summary>
        /// Timer subscriptions to dispose when a pick ends the sweep or the object is destroyed.
        /// </summary>
        protected readonly List<IDisposable> _disposeBuffer = new List<IDisposable>();
        /// <summary>
        /// Used only when Awake finds no "pick_a_box" settings: four lines of three coin boxes
        /// whose Probability weights OnStopClicked adds up in order.
        /// </summary>
        protected PickAboxSettings _settings = new PickAboxSettings
        {
            Enabled = true,
            IsDefault = false,
            Id = "asdasdvfasdvc",
            UnlockLevel = 0,
            Lines = new[]
            {
                new PickAboxSettingsLine
                {
                    // Weights 1, 0, 0 make this line always yield box 0, because every draw from
                    // 0.00 to 0.99 is below the first running sum of 1.
                    Boxes = new[]
                    {
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 111,
                            Probability = 1
                        },
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 1111,
                            Probability = 0
                        },
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 11111,
                            Probability = 0
                        }
                    }
                },
                new PickAboxSettingsLine
                {
                    Boxes = new[]
                    {
                        new PickAboxSettingsBox
                        {
                            // Weights 0, 0, 1: the sums stay at 0 until the last box, so this line
                            // always yields box 2.
                            ItemId = "coins",
                            Amount = 222,
                            Probability = 0
                        },
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 2222,
                            Probability = 0
                        },
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 22222,
                            Probability = 1
                        }
                    }
                },
                new PickAboxSettingsLine
                {
                    Boxes = new[]
                    {
                        new PickAboxSettingsBox
                        {
                            // Running sums are 0.33, 0.66 and 1.00, so a draw of 0.50 yields box
                            // 1.
                            ItemId = "coins",
                            Amount = 333,
                            Probability = 0.33f
                        },
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 3333,
                            Probability = 0.33f
                        },
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 33333,
                            Probability = 0.34f
                        }
                    }
                },
                new PickAboxSettingsLine
                {
                    Boxes = new[]
                    {
                        new PickAboxSettingsBox
                        {
                            // Box 0 can never be drawn here; a draw of 0.20 is below the running
                            // sum of 0.5 and yields box 1.
                            ItemId = "coins",
                            Amount = 444,
                            Probability = 0
                        },
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 4444,                            
                            Probability = 0.5f
                        },
                        new PickAboxSettingsBox
                        {
                            ItemId = "coins",
                            Amount = 44444,
                            Probability = 0.5f
                        }
                    }
                }
            }
        };

        protected AudioSource AudioSource
        {
            // Looked up on first use and cached after that.
            get { return _audioSource ?? (_audioSource = GetComponent<AudioSource>()); }
        }

        /// <summary>
        /// Seconds passed to AnimationBeforeOpening before the reveal sound and particle;
        /// subclasses can override it.
        /// </summary>
        protected virtual float OpeningParticleDelay { get { return 2; } }


        /// <summary>
        /// Runs before OnEnable, so _lines is already filled when OnEnable resets the cubes.
        /// </summary>
        protected void Awake()
        {            
            PickAboxSettings pickSettings;
            // Stored settings replace the built-in defaults when found; otherwise the defaults
            // stay and a warning is logged.
            if (_bonusGamesModel.TryGetSettings("pick_a_box", out pickSettings))
            {
                _settings = pickSettings;
            }
            else
            {
                Debug.LogWarning("Can't find PickAboxSettings!");
            }

            _lines.Add(_line1);
            _lines.Add(_line2);
            _lines.Add(_line3);
            _lines.Add(_line4);

            _stopButton.onClick.AddListener(OnStopClicked);
        }

        /// <summary>
        /// Resets to a fresh game each time the object is enabled: it clears the histories, hides
        /// the selector and particle, resets every cube, publishes info data with full rounds and a
        /// multiplier of 1, then signals the start.
        /// </summary>
        protected void OnEnable()
        {
            _isStarted = false;
            _currSelectedLine = -1;
            _currSelectedBoxIndex = 0;
            _totalPrize = 0;
            _choiceHistory.Clear();
            _linesHistory.Clear();
            _crystalSelector.gameObject.SetActive(false);
            _stopButton.interactable = false;
            _openBoxParticle.gameObject.SetActive(false);            
            foreach (var line in _lines)
                foreach (var cube in line)
                {
                    cube.Reset();
                }

            _roundsLeft = DefaultRaundsCount;
            _infoData.SetValueAndForceNotify(new PickABoxInfoData
            {
                IsWon = false,
                CoinsWon = 0,
                MultiBonus = 1,
                RoundsLeft = _roundsLeft
            });
            NotifyAboutStart();
        }


        protected void OnDisable()
        {
            AudioSource.Stop();
        }


        /// <summary>
        /// Resumes only when saved progress exists and has rounds left; SetCustomGameData then
        /// restores state and calls Begin itself. Returns false when there is nothing to resume.
        /// </summary>
        public bool TryStartGameIfWeHaveSavedGame()
        {
            var bonusGameProgress = _bonusGamesModel.GetCustomSettings(_keyForGameSaveIdentification);
            PickABoxProgressData pickABoxProgress = null;
            if (bonusGameProgress != null)
            {
                pickABoxProgress = bonusGameProgress.PickABox;
            }

            if (pickABoxProgress != null && pickABoxProgress.RoundsLeft > 0)
            {
                // Restores the ticket id so that later SaveProgress calls store it again.
                _tickedId = pickABoxProgress.TicketId;                
                SetCustomGameData(pickABoxProgress.ChoiceHistory, pickABoxProgress.LinesHistory, pickABoxProgress.RoundsLeft);
                return true;
            }
            return false;
        }


        public override void StartGame(string ticketId)
        {
	                base.StartGame(ticketId);
	                // Saves empty histories with full rounds at once, so a restart before the
	                // first pick still finds resumable progress for this ticket.
	                SaveProgress(new long[0], new long[0], DefaultRaundsCount);
        }


        protected override void Begin()
        {            
            _isStarted = true;
            if (_currSelectedLine >= 0)
            {
                // load game from saved progress
                for (var i = 0; i < _linesHistory.Count; i++)
                {
                    var line = i / _line1.Length;
                    var index = i - _line1.Length * line;

                    // The picked cube gets the marked colors and opens, and the others show their
                    // prize, after a short delay.
                    _lines[line][index].SetPrize(_linesHistory[i], _choiceHistory[line] == index,
                        textColor, outlineColor, markedTextColor, markedOutlineColor);

                    if (_choiceHistory[line] == index)
                    {
                        Observable.Timer(TimeSpan.FromSeconds(0.1f)).Subscribe(_ =>
                        {
                            _lines[line][index].Open();
                        });
                    }
                    else
                    {
                        Observable.Timer(TimeSpan.FromSeconds(0.1f)).Subscribe(_ =>
                        {
                            _lines[line][index].ShowHidenPrize();
                        });
                    }
                }

                // Continues with the line after the last one completed.
                PlayNextLine();
            }
            else
            {
                var animator = GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger("Play");
                    // Twelve drop sounds, 0.18 s apart, accompany the "Play" animation.
                    for (var i = 1; i <= 12; i++)
                    {
                        Observable.Timer(TimeSpan.FromSeconds(i * 0.18)).Subscribe(_ =>
                        {
                            _simpleSoundHelper.PlayCustomSound(_drop);
                        });
                    }
                }
                    
                Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(x =>
                {
                    FadeLine(3, 0.5f, 0.2f, () =>
                    {
                        FadeLine(2, 0.5f, 0.2f, () =>
                        {
                            FadeLine(1, 0.5f, 0.2f, PlayNextLine);
                        });
                    });
                });
            }
        }


        /// <summary>
        /// Ends the current round. The sweep tween and pending selector timers are cancelled first
        /// so _currSelectedBoxIndex stops changing; then the prize is drawn, the history is saved
        /// and the reveal chain runs.
        /// </summary>
        protected virtual void OnStopClicked()
        {
            _simpleSoundHelper.PlayButtonTap(_inGameSettings.SoundVolume);
            _roundsLeft--;
            _stopButton.interactable = false;

            if (_currLineSequence != null)
            {
                _currLineSequence.Kill();
            }
            RemoveListenersAndSequences();                                

            var selectedCube = _lines[_currSelectedLine][_currSelectedBoxIndex];

            _crystalSelector.transform.DOMoveX(selectedCube.transform.position.x, 0.3f);

            var boxesInLine = _settings.Lines[_currSelectedLine].Boxes;
            // Range with int arguments excludes the maximum, so the draw is 0.00 to 0.99 in steps
            // of 0.01; the first box whose running Probability sum exceeds it wins.
            var randomValue = UnityEngine.Random.Range(0, 100) / 100f;
            var sumValue = 0f;
            var boxIndex = -1;
            for (var i = 0; i < boxesInLine.Length; i++)
            {
                sumValue += boxesInLine[i].Probability;
                if (randomValue < sumValue)
                {
                    boxIndex = i;
                    break;
                }
            }
            // When no running sum exceeds the draw, box 0 is used.
            if (boxIndex < 0)
            {
				Debug.LogWarning("[PickAboxSettings] Can't choose a box by probabilities. Probably sum of Probability doesn't equal 1?");
                boxIndex = 0;
            }

            // The drawn amount is shown on the cube under the selector, whatever the drawn box's
            // index.
            selectedCube.SetPrize(boxesInLine[boxIndex].Amount, true, textColor, outlineColor, markedTextColor, markedOutlineColor);


            _totalPrize += (long)boxesInLine[boxIndex].Amount;
            // The other cubes take the remaining amounts in settings order, skipping boxIndex.
            // With picked cube 1 and boxIndex 0: cube 0 gets amount 1, cube 1 gets amount 0, cube
            // 2 gets amount 2. The settings need as many boxes as the line has cubes.
            var startIndex = 0;
            for (var i = 0; i < _lines[_currSelectedLine].Length; i++)
            {
                if (i != _currSelectedBoxIndex)
                {
                    if (startIndex == boxIndex)
                        startIndex++;
                    _lines[_currSelectedLine][i].SetPrize(boxesInLine[startIndex].Amount, false, textColor, outlineColor, markedTextColor, markedOutlineColor);
                    _linesHistory.Add((long)boxesInLine[startIndex].Amount);
                    startIndex++;
                }
                else
                {
                    _linesHistory.Add((long)boxesInLine[boxIndex].Amount);
                    _choiceHistory.Add(i);
                }
            }


            // Publishes the rounds, histories and total, then persists them; with no rounds left
            // SaveProgress clears the saved progress.
            _infoData.Value.RoundsLeft = _roundsLeft;
            var tempLines = _linesHistory.ToArray();
            _infoData.Value.LinesHistory = tempLines;
            _infoData.Value.CoinsWon = _totalPrize;
            _infoData.Value.ChoiceHistory = _choiceHistory.ToArray();
            _infoData.SetValueAndForceNotify(_infoData.Value);
            SaveProgress(_infoData.Value.ChoiceHistory, _infoData.Value.LinesHistory, _infoData.Value.RoundsLeft);

            // After the pre-open animation, the sound and particle play at the cube. One second
            // later the cube opens and the selector fades; one more second later the other cubes
            // show their prizes, followed by either the win popup (no rounds left) or the next
            // line.
            selectedCube.AnimationBeforeOpening(() =>
            {             
                _simpleSoundHelper.PlayCustomSound(_reveal);
                
                _openBoxParticle.transform.position = new Vector3(selectedCube.transform.position.x,
                    selectedCube.transform.position.y, _openBoxParticle.transform.position.z);

                _openBoxParticle.gameObject.SetActive(true);

                // Registered so that destroying the object mid-chain disposes the pending steps.
                DisposeOnDestroy(Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(x =>
                {
                    // show contents
                    selectedCube.Open();
                    _crystalSelector.DOFade(0, 0.3f);
                    _infoData.Value.CoinsWon = _totalPrize;
                    _infoData.SetValueAndForceNotify(_infoData.Value);

                    DisposeOnDestroy(Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(xx =>
                    {
                        for (var i = 0; i < _lines[_currSelectedLine].Length; i++)
                        {
                            if (i != _currSelectedBoxIndex)
                            {
                                _lines[_currSelectedLine][i].ShowHidenPrize();
                            }
                        }

                        if (_roundsLeft <= 0)
                        {
                            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
                            {
                                // The popup's confirm callback marks the game won, saves and
                                // signals the finish.
                                _platformMain.ShowMiniGameWinLosePopup(_totalPrize, true, BonusData,
 _fbLinkName, _fbLinkdescription, _fbLinkCaption, () =>
                                {
                                    _infoData.Value.IsWon = true;
                                    _infoData.SetValueAndForceNotify(_infoData.Value);
                                    SaveProgress(_infoData.Value.ChoiceHistory, _infoData.Value.LinesHistory, _infoData.Value.RoundsLeft);
                                    NotifyAboutFinish();
                                }, "COOL", string.Empty);
                            });
                        }
                        else
                        {
                            PlayNextLine();
                        }
                    }));
                }));
            }, OpeningParticleDelay);                                            
        }


        /// <summary>
        /// Moves to the next line; past the last line it only logs the total.
        /// </summary>
        protected void PlayNextLine()
        {
            _currSelectedLine++;
            if (_currSelectedLine < _lines.Count)
            {
                PlayLine(_currSelectedLine);
            }
            else
            {
                Debug.Log(("[PickABoxGame] GAME OVER!!!!!! PRIZE=" + _totalPrize).ToColorYellow());
            }
        }


        /// <summary>
        /// Fades every cube of the line and calls callback once, when the count of finished fades
        /// reaches the line's length.
        /// </summary>
        protected void FadeLine(int line, float alpha, float time, Action callback = null)
        {
            var isAllCallback = 0;
            foreach (var t in _lines[line])
            {
                t.Fade(alpha, time, () =>
                {
                    isAllCallback++;
                    if (isAllCallback >= _lines[line].Length && callback != null)
                    {
                        callback();
                    }
                });
            }
        }


        /// <summary>
        /// Fades the line in, then enables the stop button and loops the selector over cubes 0, 1,
        /// 2, 1, 0, spending time seconds on each move. The highlighted cube switches halfway
        /// through each move, so the selection follows the nearer cube.
        /// </summary>
        protected virtual void PlayLine(int line, float time = 1f)
        {
            _openBoxParticle.gameObject.SetActive(false);
            // make line visible
            FadeLine(line, 1, 0.3f, () =>
            {
                _stopButton.interactable = true;
                _crystalSelector.transform.position = _lines[line][0].transform.position;
                _crystalSelector.DOFade(1, 0.3f);
                _lines[line][0].PlayBoxSelectorAnimation();
                SetSelectedBox(line, 0);

                // First switch, halfway along the move to cube 1; each later switch is scheduled
                // from the OnComplete of the move before it.
                DisposeOnDestroy(Observable.Timer(TimeSpan.FromSeconds(time / 2)).Subscribe(x =>
                {
                    SetSelectedBox(line, 1);
                }));

                _currLineSequence = DOTween.Sequence();
                _currLineSequence.Append(_crystalSelector.transform.DOMoveX(_lines[line][1].transform.position.x, time)
                    .SetEase(Ease.Linear).OnComplete(() =>
                    {
                        DisposeOnDestroy(Observable.Timer(TimeSpan.FromSeconds(time / 2)).Subscribe(x =>
                        {
                            SetSelectedBox(line, 2);
                        }));
                    }));
                _currLineSequence.Append(_crystalSelector.transform.DOMoveX(_lines[line][2].transform.position.x, time)
                    .SetEase(Ease.Linear).OnComplete(() =>
                    {
                        DisposeOnDestroy(Observable.Timer(TimeSpan.FromSeconds(time / 2)).Subscribe(x =>
                        {
                            SetSelectedBox(line, 1);
                        }));
                    }));
                _currLineSequence.Append(_crystalSelector.transform.DOMoveX(_lines[line][1].transform.position.x, time)
                    .SetEase(Ease.Linear).OnComplete(() =>
                    {
                        DisposeOnDestroy(Observable.Timer(TimeSpan.FromSeconds(time / 2)).Subscribe(x =>
                        {
                            SetSelectedBox(line, 0);
                        }));
                    }));
                _currLineSequence.Append(_crystalSelector.transform.DOMoveX(_lines[line][0].transform.position.x, time)
                    .SetEase(Ease.Linear).OnComplete(() =>
                    {
                        DisposeOnDestroy(Observable.Timer(TimeSpan.FromSeconds(time / 2)).Subscribe(x =>
                        {
                            SetSelectedBox(line, 1);
                        }));
                    }));
                // Loops until OnStopClicked, RemoveListenersAndSequences or OnDestroy kills it.
                _currLineSequence.SetLoops(int.MaxValue);
            });
        }


        /// <summary>
        /// Stores the line and cube the stop button will pick, and moves the selector animation to
        /// that cube alone.
        /// </summary>
        protected virtual void SetSelectedBox(int line, int index)
        {
            _crystalSelector.gameObject.SetActive(true);
            _currSelectedLine = line;
            _currSelectedBoxIndex = index;
            for (var i = 0; i < _lines[line].Length; i++)
            {
                if (i != index)
                {
                    _lines[line][i].HideBoxSelectorAnimation();
                }
            }
            _lines[line][index].PlayBoxSelectorAnimation();
        }

        public void DisposeOnDestroy(IDisposable disposable)
        {
            _disposeBuffer.Add(disposable);
        }

        private void OnDestroy()
        {
            RemoveListenersAndSequences();
        }

        /// <summary>
        /// Kills the sweep and disposes the pending timers, which cancels scheduled selector
        /// changes and reveal steps; the buffer is emptied so later registrations start fresh.
        /// </summary>
        protected void RemoveListenersAndSequences()
        {
            if (_currLineSequence != null)
            {
                _currLineSequence.Kill();
            }

            // remove listeners
            for (var i = 0; i < _disposeBuffer.Count; i++)
            {
                if (_disposeBuffer[i] != null)
                {
                    _disposeBuffer[i].Dispose();
                }
            }
            _disposeBuffer.Clear();
        }


        protected void OnResetClicked()
        {
            PlayLine(0);
            _openBoxParticle.gameObject.SetActive(false);
            _crystalSelector.DOFade(1, 0.3f);
            foreach (var line in _lines)
            {
                foreach (var cube in line)
                {
                    cube.Reset();
                }
            }
        }


        /// <summary>
        /// Restores a saved game and is refused once Begin has run. Pending timers are dropped, the
        /// histories and rounds are restored, the total is rebuilt from the picks and published,
        /// then Begin resumes.
        /// </summary>
        protected void SetCustomGameData(long[] choiceHistory, long[] linesHistory, int roundsLeft)
        {
            if (_isStarted)
            {
                Debug.LogError("Can't set custom data, because game is started...");
                return;
            }

            Debug.Log(("[PickABoxGame] SetCustomGameData choiceHistory=" + choiceHistory + " linesHistory=" + linesHistory + " roundsLeft=" + roundsLeft).ToColorWhite());
            RemoveListenersAndSequences();

            _choiceHistory = new List<long>();
            if (choiceHistory != null)
            {
                _choiceHistory.AddRange(choiceHistory);
            }

            if (linesHistory != null)
            {
                _linesHistory.AddRange(linesHistory);
            }

            _roundsLeft = roundsLeft;
            _currSelectedLine = DefaultRaundsCount - roundsLeft - 1;
            _totalPrize = 0;

            if (choiceHistory != null)
            {
                for (var i = 0; i < choiceHistory.Length; i++)
                {
                    _totalPrize += linesHistory[choiceHistory[i] + i * _lines[i].Length];
                }
            }

            _infoData.Value.CoinsWon = _totalPrize;
            _infoData.Value.IsWon = false;
            _infoData.Value.RoundsLeft = _roundsLeft;
            _infoData.Value.LinesHistory = linesHistory;
            _infoData.Value.ChoiceHistory = choiceHistory;
            _infoData.SetValueAndForceNotify(_infoData.Value);
            Begin();
        }


        /// <summary>
        /// While rounds remain, stores progress under _keyForGameSaveIdentification; at zero rounds
        /// the PickABox entry is cleared so the game is not resumed. In both cases the settings are
        /// saved.
        /// </summary>
        protected void SaveProgress(long[] selectedIndexes, long[] completedLines, int roundsLeft)
        {
            var bonusGameProgress = _bonusGamesModel.GetCustomSettings(_keyForGameSaveIdentification);
            if (roundsLeft > 0)
            {
                bonusGameProgress.PickABox = new PickABoxProgressData
                {
                    TicketId = _tickedId,
                    RoundsLeft = roundsLeft,
                    ChoiceHistory = selectedIndexes,
                    LinesHistory = completedLines,
                };

            }
            else
            {
                bonusGameProgress.PickABox = null;
            }
            _bonusGamesModel.SaveCustomSettings(_keyForGameSaveIdentification, bonusGameProgress);
        }
    }
}
