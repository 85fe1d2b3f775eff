/*
 * Runs a three-reel slot machine mini-game. On enable it loads one sprite per configured slot and,
 * once every sprite has arrived, builds a shuffled strip for each reel. A pull chooses each reel's
 * stop position by weighted random and works out the payout at once. The reels then spin, and
 * their completion callbacks advance `_spinCounter` until all three have stopped. After that the
 * payout is added and published through `_infoData`, and the game either re-enables the pull or
 * runs the finish sequence. `SaveProgress` and `TryStartGameIfWeHaveSavedGame` share one saved
 * record, so a game that has started but has not been pulled can be resumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.WebApi.DTO.MiniGames;
using Assets.Platform.ImageCacher;
// ReSharper disable UseStringInterpolation

namespace Assets.Platform.MiniGames.SlotMachine.Scripts
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using UniRx;
    using Zenject;

    public class SlotMachineGame : MiniGameBase<SlotMachineInfoData>
    {
        public const int DefaultRaundsCount = 1;

        [SerializeField] private Button _actionButton;

        [SerializeField] private SlotItem[] _slots;

        [SerializeField] private GameObject _collectCoinsParticle;

        [SerializeField] private AudioClip _slotAppear;
        [SerializeField] private AudioClip _slotSpin;
        [SerializeField] private AudioClip _reelStop;
        [SerializeField] private AudioClip _collectCoinsSound;

        

        /// <summary>
        /// Set to 1 on enable or restored from saved progress, and decremented on each pull; when
        /// it reaches zero or below after a spin, the finish sequence starts.
        /// </summary>
        private int _roundsLeft;

        [Inject] private InGameSettingsModel _inGameSettings;

        [Inject] private BonusGamesModel _bonusGamesModel;
        [Inject] PlatformMain _platformMain;
        [Inject] SimpleSoundHelper _simpleSoundHelper;
        [Inject] private WebImageCacher _cacher;

        /// <summary>
        /// Holds -1 while idle, is set to 0 by a pull and is incremented once per reel callback, so
        /// 3 means all reels have stopped; `OnSpinAlmostFinished` skips its sound while the value
        /// is negative.
        /// </summary>
        private ReactiveProperty<int> _spinCounter = new ReactiveProperty<int>(value: -1);

        private bool _isPreviewMode;
        private SlotMachineSettings _gameConfig;
        /// <summary>
        /// One payout per reel, computed in `OnPullClick` before the reels stop and read again in
        /// `OnSpinFinished`.
        /// </summary>
        private List<decimal> _winResult;
        private AudioSource _audioSource;

        /// <summary>
        /// Filled asynchronously as sprites load, and cleared on every enable so each activation
        /// reloads them.
        /// </summary>
        private ReactiveCollection<SlotImageWrapper> _slotImages = new ReactiveCollection<SlotImageWrapper>();

        public IReadOnlyReactiveProperty<int> SpinCounter
        {
            get { return _spinCounter; }
        }

        private void Awake()
        {          
            // The listener is added in `Awake`, which runs once, so it is not registered again on
            // each enable.
            _actionButton.onClick.AddListener(OnPullClick);
            _audioSource = GetComponent<AudioSource>();
            _audioSource.clip = _slotAppear;
            _audioSource.Play();
        }

        private void OnEnable()
        {
            _collectCoinsParticle.SetActive( false );
            // Clearing here matters because the readiness check below compares this count with the
            // configured slot count.
            _slotImages.Clear();
            _bonusGamesModel.TryGetSettings("slot_machine", out _gameConfig);

            // Fires once, on the add that makes the loaded count equal the configured count, so
            // the reels are built only after every sprite is present; it is subscribed before the
            // loads start so that images returned immediately are still counted.
            _slotImages.ObserveAdd().Where(i => _gameConfig.Slots.Length == _slotImages.Count && _slotImages.Count > 0).First().Subscribe(img =>
            {
                 Debug.Log($"[SlotMachineGame] slots images ready!");
                    
                    var visibleSpritesIDs = new List<string>();
 
                    // Nothing saved yet: nine empty ids, so every reel is shuffled.
                    var visibleImages = PlayerPrefs.GetString( "SlotMachineVisibleImages", ",,,,,,,," ); 
                    if ( !String.IsNullOrEmpty( visibleImages ))
                    {
                        // Entries 0–2, 3–5 and 6–8 are read below as the top three ids of reels
                        // one, two and three, so the saved string is expected to split into nine
                        // parts.
                        visibleSpritesIDs = visibleImages.Split( ',' ).ToList();      
                    }    
                    
                    // Saved ids sort to keys 1–3 in their saved order, and every other image gets
                    // a random key from 4 to 99 (the int overload of `Random.Range` excludes the
                    // maximum), so the rest of the strip is shuffled.
                    var sortedImages = _slotImages.OrderBy(x => { 
                        if(x.ImageId == visibleSpritesIDs[0])
                            return 1; 
                        if(x.ImageId == visibleSpritesIDs[1])
                            return 2;
                        if(x.ImageId == visibleSpritesIDs[2])
                            return 3;
                        return Random.Range(4, 100);
                    }).ToArray();
                    // The outer reels receive mirrored extra arguments (8, 15 and -8, -15) and the
                    // middle reel receives zeros.
                    _slots[0].Init(sortedImages, ESpinDirection.Down, 8, 15);

                    sortedImages = _slotImages.OrderBy(x => { 
                        if(x.ImageId == visibleSpritesIDs[3])
                            return 1; 
                        if(x.ImageId == visibleSpritesIDs[4])
                            return 2;
                        if(x.ImageId == visibleSpritesIDs[5])
                            return 3;
                        return Random.Range(4, 100);
                    }).ToArray();
                    _slots[1].Init(sortedImages, ESpinDirection.Down, 0, 0);

                    sortedImages = _slotImages.OrderBy(x => { 
                        if(x.ImageId == visibleSpritesIDs[6])
                            return 1; 
                        if(x.ImageId == visibleSpritesIDs[7])
                            return 2;
                        if(x.ImageId == visibleSpritesIDs[8])
                            return 3;
                        return Random.Range(4, 100);
                    }).ToArray();
                    _slots[2].Init(sortedImages, ESpinDirection.Down, -8, -15);
            });
            
            foreach ( var slot in _gameConfig.Slots )
            {
                // Only the first non-null sprite per slot is taken, so each configured slot adds
                // exactly one wrapper.
                _cacher.GetImage(slot.ImageId).Where(image => image != null).First().Subscribe(image =>
                {
                    _slotImages.Add(new SlotImageWrapper(slot, image));
                });
            }

            // Also applied in `StartGame` and `StartPreviewMode`, which overwrite this value when
            // they are called after enable.
            _actionButton.interactable = !_isPreviewMode;

            _roundsLeft = 1;

            _infoData.SetValueAndForceNotify(new SlotMachineInfoData()
            {
                IsWon = false,
                CoinsWon = 0,
                MultiBonus = 1,
                RoundsLeft = _roundsLeft
            });

            NotifyAboutStart();
        }

        private void OnPullClick()
        {
            _actionButton.interactable = false;
            _roundsLeft--;
            _spinCounter.Value = 0;
            // Raised only for this forced notification and cleared right after it, so observers
            // see `IsPullClicked` as a one-shot signal.
            _infoData.Value.IsPullClicked = true;
            _infoData.SetValueAndForceNotify( _infoData.Value );
            _infoData.Value.IsPullClicked = false;
            // Saving zero rounds removes the stored record, so a game interrupted after the pull
            // cannot be resumed.
            SaveProgress( 0, 0 );

            var generatedWinPosition1 = GetWinPosition( 0 );
            var generatedWinPosition2 = GetWinPosition( 1 );
            var generatedWinPosition3 = GetWinPosition( 2 );

            // The first arguments come from rising ranges (2–3, 5–6, 8–9), and the spin sounds
            // start 0, 0.25 and 0.5 seconds apart, one reel after another.
            _slots[0].Spin(Random.Range(2, 4), generatedWinPosition1, Ease.InBack, OnSpinAlmostFinished, OnSpinFinished);
            _slots[1].Spin(Random.Range(5, 7), generatedWinPosition2, Ease.InBack, OnSpinAlmostFinished, OnSpinFinished);
            _slots[2].Spin(Random.Range(8, 10), generatedWinPosition3, Ease.InBack, OnSpinAlmostFinished, OnSpinFinished);
            _slots[0].PlaySound(_slotSpin, 0f, true);
            _slots[1].PlaySound(_slotSpin, 0.25f, true);
            _slots[2].PlaySound(_slotSpin, 0.5f, true);
            _winResult = GetWinCoins( new [] { generatedWinPosition1, generatedWinPosition2, generatedWinPosition3 } );
            // Takes the first positive per-reel value, not their sum; for example [0, 40, 40]
            // gives 40.
            var coinsWon = _winResult.FirstOrDefault( x => x > 0 );
            Debug.Log( $"[SlotMachineGame] OnPullClick {string.Join(",", _winResult.Select( x => ( ( int ) x ).ToString() ).ToArray())} coinsWon={coinsWon}".ToColorYellow());
        }

        /// <summary>
        /// Maps each reel position to its configured slot and returns three per-reel payouts: three
        /// of a kind fills all cells, a left pair fills cells 0–1 and a right pair fills cells 1–2,
        /// with wilds standing in for any symbol. Each position must exist in the config, because
        /// `First` throws when no slot matches.
        /// </summary>
        private List<decimal> GetWinCoins( int[] pos )
        {
            var winCoins = new List<decimal>(new decimal[ 3 ]);
            var itemIds = new List<SlotMachineSlot>();

            for ( var i = 0; i < pos.Length; i++ )
            {
                var item = _gameConfig.Slots.First( s => s.Position == pos[ i ] );
                itemIds.Add( item );
            }

            // This covers three of a kind, a pair plus one wild, or two wilds plus one symbol. For
            // example, with positions [3,3,5] where 5 is wild, all three cells get slot 3's
            // `ThreeMatches`.
            if ( ( pos[ 0 ] == pos[ 1 ] && pos[ 1 ] == pos[ 2 ] ) //111
                 || ( pos[ 0 ] == pos[ 1 ] && itemIds[ 2 ].IsWild ) //112
                 || ( pos[ 0 ] == pos[ 2 ] && itemIds[ 1 ].IsWild ) //121
                 || ( pos[ 1 ] == pos[ 2 ] && itemIds[ 0 ].IsWild ) //211
                 || ( !itemIds[ 0 ].IsWild && itemIds[ 1 ].IsWild && itemIds[ 2 ].IsWild ) //122
                 || ( itemIds[ 0 ].IsWild && !itemIds[ 1 ].IsWild && itemIds[ 2 ].IsWild ) //212  
                 || ( itemIds[ 0 ].IsWild && itemIds[ 1 ].IsWild && !itemIds[ 2 ].IsWild ) //221
            )
            {
                var nonWild = itemIds.FirstOrDefault( x => !x.IsWild );
                var value = 0m;
                if ( nonWild != null )
                {
                    value = nonWild.ThreeMatches;
                }
                else
                {
                    value = itemIds[ 0 ].ThreeMatches; //222
                }

                for ( var x = 0; x < itemIds.Count; x++ )
                {
                    winCoins[ x ] = value;
                }
            }
            else if ( ( pos[ 0 ] == pos[ 1 ] && pos[ 1 ] != pos[ 2 ] ) //112
                      || ( pos[ 0 ] != pos[ 1 ] && itemIds[ 0 ].IsWild ) //122
            )
            {
                // When reel one is wild, the pair is priced by reel two's symbol.
                var value = ( itemIds[ 0 ].IsWild ? itemIds[ 1 ].TwoMatches : itemIds[ 0 ].TwoMatches );

                winCoins[ 0 ] = value;
                winCoins[ 1 ] = value;
                winCoins[ 2 ] = 0;
            }
            else if ( ( pos[ 1 ] == pos[ 2 ] && pos[ 1 ] != pos[ 0 ] ) //211
                      || ( pos[ 1 ] != pos[ 2 ] && ( itemIds[ 1 ].IsWild || itemIds[ 2 ].IsWild ) )
            ) //212 // 221
            {
                var value = itemIds[ 1 ].IsWild ? itemIds[ 2 ].TwoMatches : itemIds[ 1 ].TwoMatches;

                winCoins[ 0 ] = 0;
                winCoins[ 1 ] = value;
                winCoins[ 2 ] = value;
            }

            Debug.Log( $"[SlotMachineGame] GetWinCoins: [{string.Join(",", pos.Select( x => x.ToString()).ToArray())}] =>  [{string.Join(",", winCoins.Select( x => ( ( int ) x ).ToString()).ToArray())}]" );

            return winCoins;
        }

        /// <summary>
        /// Weighted pick for reel `id`. A roll from 0 to 99 is compared with a running sum of that
        /// reel's weights, and the first slot whose running sum exceeds the roll wins. For example,
        /// weights 50, 30 and 20 with a roll of 65 give sums of 50 and then 80, so the second
        /// slot's `Position` is returned. If the sum never exceeds the roll, -1 is returned.
        /// </summary>
        private int GetWinPosition( int id )
        {
            var result = -1;
            var randomValue = ( decimal ) Random.Range( 0, 100 );

            var sum = 0m;

            result = -1;
            for ( var i = 0; i < _gameConfig.Slots.Length; i++ )
            {
                var valueX = 0m;
                switch ( id )
                {
                    case 0:
                        valueX = _gameConfig.Slots[ i ].ReelOne;
                        break;
                    case 1:
                        valueX = _gameConfig.Slots[ i ].ReelTwo;
                        break;
                    case 2:
                        valueX = _gameConfig.Slots[ i ].ReelThree;
                        break;
                    default:
                        Debug.LogError("[SlotMachineGame] Something wrong! id should 0 1 or 2");
                        break;
                }

                sum += valueX;

                if ( randomValue < sum )
                {
                    result = _gameConfig.Slots[ i ].Position;

                    break;
                }
            }

            return result;
        } //end GetWinPosition

        /// <summary>
        /// Each reel calls this once near its stop; the counter only rises here, so it moves
        /// 0→1→2→3 during one pull.
        /// </summary>
        private void OnSpinAlmostFinished()
        {
            var counter = _spinCounter.Value;
            // The stop sound plays on the reel whose index equals the number of earlier calls, not
            // necessarily on the reel that triggered the callback.
            if(counter >= 0 && counter < _slots.Length)
                _slots[counter].PlaySound(_reelStop, 0, false);
            
            _spinCounter.Value += 1;
        }

        private void OnSpinFinished()
        {
            // Every call before the third almost-finished callback does nothing, so the result is
            // handled only once all reels are near their stop.
            if ( _spinCounter.Value >= 3 )
            {
                var coinsWon = _winResult.FirstOrDefault( x => x > 0 );
                
                _infoData.Value.CoinsWon += coinsWon;
                var visibleImages = new List<SlotImageWrapper>();
                // Gathers three rows from each of the three reels in reel-major order, giving nine
                // entries: reel 0 rows 0–2, then reel 1 rows 0–2, then reel 2 rows 0–2.
                for ( var i = 0; i < 3; i++ )
                {
                    for (var j = 0; j < 3; j++)
                    {
                        visibleImages.Add(_slots[i].GetSlotImageData(j));
                    }
                }
                _infoData.Value.AllVisibleSlots = visibleImages;
                _infoData.SetValueAndForceNotify( _infoData.Value );

                if ( coinsWon >= 1 )
                {
                    for ( var i = 0; i < _slots.Length; i++ )
                    {
                        _slots[i].WinBilnking();
                    }
                }

                // Since `_roundsLeft` starts at 1 and each pull decrements it, a single-round game
                // always takes this branch after its spin.
                if ( _roundsLeft <= 0 )
                {
       
                    Observable.Timer( TimeSpan.FromSeconds( 0.4f ) ).Subscribe( x =>
                    {
                        // Tests the accumulated total, not just this spin, so coins from a
                        // restored game also lead to the win popup.
                        if ( _infoData.Value.CoinsWon > 0 )
                        {
                            _collectCoinsParticle.SetActive( true );
                            _audioSource = GetComponent<AudioSource>();
                            _audioSource.clip = _collectCoinsSound;
                            _audioSource.Play();

                            Observable.Timer( TimeSpan.FromSeconds( 2f ) ).Subscribe(_ =>
                            {
                                _platformMain.ShowMiniGameWinLosePopup( ( long ) _infoData.Value.CoinsWon, true, BonusData, _fbLinkName, _fbLinkdescription, _fbLinkCaption, () =>
                                {
                                    _infoData.Value.IsWon = true;
                                    _infoData.SetValueAndForceNotify( _infoData.Value );
                                    NotifyAboutFinish();
                                    // Reset only after the popup callback runs, so the counter
                                    // stays at 3 while the popup is shown.
                                    _spinCounter.Value = -1;
                                }, "YO-HO-HO", "#94f6ff" );


                            });
                        }
                        else
                        {
                            // The loss path resets the counter at once and finishes after 1.5
                            // seconds with zero rounds and no win.
                            _spinCounter.Value = -1;
                            Observable.Timer( TimeSpan.FromSeconds( 1.5f ) ).Subscribe( __ =>
                            {
                                _infoData.Value.RoundsLeft = 0;
                                _infoData.Value.IsWon = false;
                                _infoData.SetValueAndForceNotify( _infoData.Value );
                                NotifyAboutFinish();
                            } );
                        }

                    } );
                }
                else
                {
                    // Rounds remain, so the pull is enabled again and the new count is published.
                    _actionButton.interactable = true;
                    _infoData.Value.RoundsLeft = _roundsLeft;
                    _infoData.SetValueAndForceNotify( _infoData.Value );
                }
            }
        }

        /// <summary>
        /// Republishes the current data unchanged and finishes without waiting for the reels or the
        /// popup.
        /// </summary>
        public void ForceEndGame()
        {
            _infoData.SetValueAndForceNotify( _infoData.Value );
            NotifyAboutFinish();
        }

        protected override void NotifyAboutFinish()
        {
            base.NotifyAboutFinish();
        }

        public override void StartGame( string ticketId )
        {
            _isPreviewMode = false;

            _actionButton.interactable = !_isPreviewMode;

            base.StartGame( ticketId );

            // Stores a resumable record with one round, no coins and the current `_tickedId`; the
            // first pull clears it again.
            SaveProgress( 1, 0 );
        }

        /// <summary>
        /// Preview mode only disables the pull button; the reels are still built when the object is
        /// enabled.
        /// </summary>
        public void StartPreviewMode()
        {
            _isPreviewMode = true;
            _actionButton.interactable = _isPreviewMode == false;
        }

        public bool TryStartGameIfWeHaveSavedGame()
        {
            // Reads the SlotMachine entry that SaveProgress writes.
            var gameProgress = _bonusGamesModel.GetCustomSettings( _keyForGameSaveIdentification );

            var gameData = gameProgress?.SlotMachine;

            // Records with no rounds left are ignored, and because `SaveProgress` stores `null`
            // for zero rounds, such records are not normally kept.
            if ( gameData != null && gameData.RoundsLeft > 0 )
            {
                _tickedId = gameData.TicketId;
                SetCustomGameData( gameData.RoundsLeft, gameData.CoinsWon );
                return true;
            }

            return false;
        } //end TryStartGameIfWeHaveSavedGame

        /// <summary>
        /// Restores the round count and the coin total from saved progress, and forces a
        /// notification so observers refresh.
        /// </summary>
        private void SetCustomGameData( int progressRoundsLeft, long progressCoinsWon )
        {
            _roundsLeft = progressRoundsLeft;
            _infoData.Value.CoinsWon = progressCoinsWon;
            _infoData.SetValueAndForceNotify( _infoData.Value );
        }

        /// <summary>
        /// Overwrites only the `SlotMachine` entry of the shared custom settings; any other entry
        /// is written back as it was read.
        /// </summary>
        private void SaveProgress( int roundsLeft, long coinsWon )
        {
            var savedData = _bonusGamesModel.GetCustomSettings( _keyForGameSaveIdentification );

            if ( roundsLeft > 0 )
            {
                savedData.SlotMachine = new SlotMachineProgressData()
                {
                    TicketId = _tickedId,
                    RoundsLeft = roundsLeft,
                    CoinsWon = coinsWon
                };
            }
            else
            {
                savedData.SlotMachine = null;
            }

            _bonusGamesModel.SaveCustomSettings( _keyForGameSaveIdentification, savedData );
            
        }

    } //end class SlotMachineGame

    public class SlotMachineInfoData : MiniGamesInfoData
    {
        /// <summary>
        /// True only during the forced notification inside `OnPullClick`.
        /// </summary>
        public bool IsPullClicked;
        /// <summary>
        /// Nine entries taken from the three visible rows of each reel, filled after every
        /// completed spin.
        /// </summary>
        public List<SlotImageWrapper> AllVisibleSlots;
    }

    /// <summary>
    /// Pairs a configured slot with its loaded sprite; `Position` and `ImageId` are read from the
    /// slot each time, and the reel ordering and the saved-id matching use them.
    /// </summary>
    public class SlotImageWrapper
    {
        private Sprite _sprite;
        private SlotMachineSlot _slot;
        public Sprite Sprite => _sprite;
        public int Position => _slot.Position;
        public string ImageId => _slot.ImageId;
        public SlotImageWrapper(SlotMachineSlot slot, Sprite sprite)
        {
            _slot = slot;
            _sprite = sprite;
        }
    }
} //end namespace
