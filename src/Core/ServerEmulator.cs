/*
 * Runs a solitaire match locally between the local user and a bot. Each game builds a GameRoom
 * with two UserContainers, index 0 for the user and 1 for the bot. They share one GameRoomEvents
 * instance but each gets its own desk model, bridge, user provider and rules, each provider's
 * opponent view is wired to the other player's desk, and an AiServerEmulator drives the bot's
 * bridge. FindGame takes the match and layout from SkMatchService and reports the result back to
 * it, while CreateTutorialGame uses a generated desk with fixed card positions and no server
 * calls. Both return the user's bridge and publish the outcome on MatchCompletedObserver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts;
using Assets.Scripts.WebApi;
using Assets.Scripts.WebApi.Models;
using Controller;
using DG.Tweening;
using Facebook.Unity;
using Model;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Utils;
using View;
using Random = UnityEngine.Random;

namespace Core
{
    /// <summary>
    /// Bot name and strength handed to each ServerBridge; the tutorial passes strength -1 and an
    /// empty name.
    /// </summary>
    public class DebugBotInfo
    {
        public string BotName;
        public int BotStrength;
    }

    /// <summary>
    /// Stands for standalone(Offline) game server.
    /// </summary>
    public class ServerEmulator
    {
        /// <summary>
        /// State of one match. Both factory methods fill Users with exactly two entries, the local
        /// user at 0 and the bot at 1.
        /// </summary>
        public class GameRoom
        {
            public string Id { get; set; }

            public StartDeskInfo StartDeck { get; set; }

            public UserContainer[] Users;

            public GameRoomEvents RoomEvents { get; set; }

            public float XpMultiplayer { get; set; }
        }

        /// <summary>
        /// Each created game appends its bot, so the list grows by one per call.
        /// </summary>
        public List<BotCharacter> Opponents = new List<BotCharacter>();

        /// <summary>
        /// Lambdas in both factory methods read this field when they run, not when they were
        /// created.
        /// </summary>
        private GameRoom _room;

        private readonly IShopContext _shopContext;
        private readonly Subject<Tuple<string, FinishMatchResult>>
            _matchCompletedStream = new Subject<Tuple<string, FinishMatchResult>>();

        private readonly string _localUserId;

        /// <summary>
        /// Stays 0 when no location is given.
        /// </summary>
        private readonly float _xpMultiplayer;

        private AiServerEmulator _aiServer;

        /// <summary>
        /// Sum of the user's XP gains reported by the desk. FindGame truncates it to long in the
        /// finish report, so 12.7 becomes 12.
        /// </summary>
        private float _collectedUserXp = 0;

        private FeaturesService _featuresService;
        private ScoresFeature _scoreFeature;
        private GameSettingsFeature _gameSettingsFeature;
        private SkMatchService _matchService;
        private SkReportingService _skReportingService;

        private Location _location;
        LayoutGenerator _layoutGenerator;

        /// <summary>
        /// Resolves its services from the static DI containers, so both installers must be set up
        /// before construction; location may be null.
        /// </summary>
        public ServerEmulator(IShopContext shopContext,
            string localUserId, Location location)
        {
            _layoutGenerator = new LayoutGenerator();

            _shopContext = shopContext;
            _localUserId = localUserId;
            _location = location;
            if (_location != null)
            {
                _xpMultiplayer = _location.XpMultiplayer;
            }

            _skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
            _matchService = SKLoaderInstaller.DiContainer.Resolve<SkMatchService>();
            _featuresService = PlatformInstaller.DiContainer.Resolve<FeaturesService>();
            _scoreFeature = _featuresService.GetFeature<ScoresFeature>();
            _gameSettingsFeature = _featuresService.GetFeature<GameSettingsFeature>();
        }

        private IShopContext UserShopContext => _shopContext;

        /// <summary>
        /// Creates a new AiShopContext on every access.
        /// </summary>
        private IShopContext BotShopContext => new AiShopContext();

        /// <summary>
        /// Shop where boosters cost nothing and every booster may be used. BuyBooster reports
        /// success through its callback synchronously, before returning.
        /// </summary>
        public class AiShopContext : IShopContext
        {
            public AiShopContext()
            {
            }

            public void Init(ICoreProvider Core)
            {
            }

            public float GetBoosterCost(BoosterType boosterType)
            {
                return 0;
            }

            public bool BuyBooster(BoosterType boosterType, Action<bool> callback)
            {
                callback(true);
                return true;
            }

            public string GetBoosterSkuId(BoosterType boosterType)
            {
                return "fake_bot_booster";
            }

            public bool CanUseBooster(BoosterType boosterType)
            {
                return true;
            }
        }

        /// <summary>
        /// Emits the winner id, or the user id in the tutorial, paired with the finish result.
        /// </summary>
        public IObservable<Tuple<string, FinishMatchResult>> MatchCompletedObserver => _matchCompletedStream;

        /// <summary>
        /// Builds the tutorial room without calling the match service; the bot is added to
        /// Opponents first.
        /// </summary>
        public IServerMultiplayerBridge CreateTutorialGame(BotCharacter tutorialBot)
        {
            Opponents.Add(tutorialBot);

            string matchId = "tutorial_match";
            // The generated desk is rearranged so the tutorial always starts from the same known
            // card placements.
            var startDesk = _layoutGenerator.InitStartDesk();
            SetTutorialCards(startDesk);
            _room = new GameRoom
            {
                Id = matchId,
                StartDeck = startDesk,
                Users = new UserContainer[2],
                RoomEvents = new GameRoomEvents(),
                XpMultiplayer = _xpMultiplayer,
            };

            // ############################## Setup User ##############################

            _room.Users[0] = new UserContainer
            {
                UserDesk = UserDeskModel.InitFromStartDesk(_room.StartDeck),
                Bridge = new ServerBridge(_room.RoomEvents,
                    _room.XpMultiplayer, matchId, _location,
                    true, new DebugBotInfo
                    {
                        BotStrength = -1,
                        BotName = string.Empty
                    }),
            };

            // In the tutorial the local user also gets the bot shop, so boosters cost nothing
            // there.
            _room.Users[0].User = new MultiplayerUserProvider(_localUserId, BotShopContext,
                _room.Users[0].Bridge,
                _room.Users[0].UserDesk, _scoreFeature, _gameSettingsFeature);
            _room.Users[0].Rules = new DefaultSolitaireRules(_room.Users[0].User, _scoreFeature);

            _room.Users[0].Bridge.localUser = _room.Users[0];
            _room.Users[0].UserDesk.ScoreCapacity = _room.Users[0].Rules.MaxScoreCapacity();
            // Accumulates the user's XP into _collectedUserXp; only the user's desk is observed.
            _room.Users[0].UserDesk.XpUpdatingStream.Subscribe(b =>
            {
                Log.D("Add {0} XP to user {1}",
                    b.addAmount, _room.Users[0].User.UserId);
                _collectedUserXp += b.addAmount;
            });

            // ############################## Setup Bot ##############################

            _room.Users[1] = new UserContainer
            {
                UserDesk = UserDeskModel.InitFromStartDesk(_room.StartDeck),
                Bridge = new ServerBridge(_room.RoomEvents,
                    _room.XpMultiplayer, matchId, _location,
                    false, new DebugBotInfo
                    {
                        BotStrength = -1,
                        BotName = string.Empty
                    }),
            };
            _room.Users[1].User = new MultiplayerUserProvider(tutorialBot.Id, BotShopContext,
                _room.Users[1].Bridge,
                _room.Users[1].UserDesk, _scoreFeature, _gameSettingsFeature);
            _room.Users[1].Rules = new DefaultSolitaireRules(_room.Users[1].User, _scoreFeature);

            _room.Users[1].Bridge.localUser = _room.Users[1];
            // The bot desk takes its capacity from the user's rules, so both desks share one
            // value.
            _room.Users[1].UserDesk.ScoreCapacity = _room.Users[0].Rules.MaxScoreCapacity();

            _room.Users[0].User.OpponentId = _room.Users[1].User.UserId;
            _room.Users[1].User.OpponentId = _room.Users[0].User.UserId;

            // ############################## Setup proxy

            SetDeskModelProxy(_room.Users[0].User, _room.Users[1].UserDesk);
            // Together with the call above, this cross-links the players so each provider's
            // OpponentFoundations reads the other player's desk.
            SetDeskModelProxy(_room.Users[1].User, _room.Users[0].UserDesk);

            // Every non-empty winner value produces a result keyed by the user's id, with an empty
            // level-up bonus list and no server call.
            _room.Users[0].Bridge.WinnerObserver.Where(u => !string.IsNullOrEmpty(u)).Subscribe(u =>
            {
                var match = new FinishMatchResult()
                {
                    LevelUpBonus = new CountableItem[] {}
                };

                _matchCompletedStream.OnNext(Tuple.Create(_room.Users[0].User.UserId, match));
            });

            // The bot is driven by a single rule item keyed ai_tutorial.
            _aiServer = new AiServerEmulator(new AiRule()
            {
                Settings = new[]
                {
                    new AiRuleItem()
                    {
                        Key = "ai_tutorial"
                    }
                }
            });
            _aiServer.CreateAiAndConnectToBridge(_room.Users[1].Bridge, 5, true);

            // The caller plays through the user's bridge, while the bot's bridge is reached only
            // by the AI.
            return _room.Users[0].Bridge;
        }

        /// <summary>
        /// Starts a match on the server and creates a new <see cref="ServerEmulator.GameRoom"/> for it.
        /// </summary>
        public IReadOnlyReactiveProperty<IServerMultiplayerBridge> FindGame(StartMatch findSettings)
        {
            // The returned property holds null until the match service answers, then the user's
            // bridge; the subject is disposed after that single value.
            var observer = new Subject<IServerMultiplayerBridge>();

            _matchService.StartMatch(findSettings).Subscribe((match) =>
            {
                Opponents.Add(match.Opponent);
                StartDeskInfo startDesk;
                // Reported with the round start: "random" for a generated desk,
                // "loaded_from_server" for a layout read from JSON.
                var deckSource = "random";
                var json = match.LayoutJson;
                try
                {
                    if (!string.IsNullOrEmpty(json))
                    {
                        startDesk = JsonConvert.DeserializeObject<StartDeskInfo>(json);
                        deckSource = "loaded_from_server";
                        // Server layouts are cleaned of surprise cards and bonuses, so surprises
                        // can be added locally later. Tableau columns are walked from the end so
                        // RemoveAt does not shift cards not yet visited; removing index 3 leaves
                        // indices 0 to 2 in place.
                        foreach (var cardsAtTableau in startDesk.CardsAtTableaus)
                        {
                            for (int i = cardsAtTableau.Count - 1; i >= 0; i--)
                            {
                                var card = cardsAtTableau[i];
                                if (card.Suit != CardSuits.Surprise)
                                {
                                    card.RemoveBonus();
                                }
                                else
                                {
                                    cardsAtTableau.RemoveAt(i);
                                }
                            }
                        }

                        foreach (var card in startDesk.CardsAtStock)
                        {
                            if (card.Suit != CardSuits.Surprise)
                            {
                                card.RemoveBonus();
                            }
                        }

                        // Stock and waste are arrays, so surprise cards are filtered out by
                        // rebuilding them after the bonuses are stripped.
                        startDesk.CardsAtStock = startDesk.CardsAtStock.Where(card => !(card.Suit == CardSuits.Surprise)).ToArray();
                        foreach (var card in startDesk.CardsAtWaste)
                        {
                            if (card.Suit != CardSuits.Surprise)
                            {
                                card.RemoveBonus();
                            }
                        }

                        startDesk.CardsAtWaste =
                            startDesk.CardsAtWaste.Where(card => !(card.Suit == CardSuits.Surprise)).ToArray();

                        // A layout without foundations gets four empty piles.
                        if (startDesk.CardsAtFoundation == null)
                        {
                            startDesk.CardsAtFoundation = new List<BaseCardInfo>[4];
                            for (int i = 0; i < 4; i++)
                            {
                                startDesk.CardsAtFoundation[i] = new List<BaseCardInfo>();
                            }
                        }
                    }
                    else
                    {
                        startDesk = _layoutGenerator.InitStartDesk();
                    }
                }
                catch (Exception e)
                {
                    // Any failure while reading or cleaning the layout falls back to a generated
                    // desk.
                    Debug.LogError("Wrogn layout JSON. " + e.Message);
                    startDesk = _layoutGenerator.InitStartDesk();
                }
                // The saved layout is the one taken before surprise cards are inserted for this
                // location, so the saved copy does not include those insertions.
                _matchService.SaveLayout(new MatchLayout()
                {
                    MatchId = match.MatchId,
                    LayoutJson = JsonConvert.SerializeObject(startDesk)
                });
                _layoutGenerator.InsertSurprizeCardsIntoDesk(startDesk, _location);
               
                _skReportingService.Gameplay_NewRoundStart(match.MatchId, deckSource);

                _room = new GameRoom
                {
                    Id = match.MatchId,
                    StartDeck = startDesk,
                    Users = new UserContainer[2],
                    RoomEvents = new GameRoomEvents(),
                    XpMultiplayer = _xpMultiplayer,
                };

                // ############################## Setup User ##############################

                _room.Users[0] = new UserContainer
                {
                    UserDesk = UserDeskModel.InitFromStartDesk(_room.StartDeck),
                    Bridge = new ServerBridge(_room.RoomEvents,
                        _room.XpMultiplayer, match.MatchId, _location,
                        true, new DebugBotInfo
                        {
                            BotStrength = match.BotStrength,
                            BotName = match.BotName
                        })
                };

                _room.Users[0].User = new MultiplayerUserProvider(_localUserId, UserShopContext, _room.Users[0].Bridge,
                    _room.Users[0].UserDesk, _scoreFeature, _gameSettingsFeature);
                _room.Users[0].Rules = new DefaultSolitaireRules(_room.Users[0].User, _scoreFeature);

                _room.Users[0].Bridge.localUser = _room.Users[0];
                _room.Users[0].UserDesk.ScoreCapacity = _room.Users[0].Rules.MaxScoreCapacity();
                _room.Users[0].UserDesk.XpUpdatingStream.Subscribe(b =>
                {
                    Log.D("Add {0} XP to user {1}",
                        b.addAmount, _room.Users[0].User.UserId);
                    _collectedUserXp += b.addAmount;
                });

                // ############################## Setup Bot ##############################

                var svStartDesk = StartDeskInfoExtension.Clone(_room.StartDeck);
                // The bot plays a copy of the desk with surprise cards removed from the tableau
                // columns only; stock and waste are left as they are.
                foreach (var cardsAtTableau in svStartDesk.CardsAtTableaus)
                {
                    cardsAtTableau.RemoveAll(info => info.Suit == CardSuits.Surprise);
                }
                _room.Users[1] = new UserContainer
                {
                    UserDesk = UserDeskModel.InitFromStartDesk(svStartDesk),
                    Bridge = new ServerBridge(_room.RoomEvents,
                        _room.XpMultiplayer, match.MatchId, _location,
                        false, new DebugBotInfo
                        {
                            BotStrength = match.BotStrength,
                            BotName = match.BotName
                        })
                };
                // The bot gets its own shop with free boosters, while the user keeps the real
                // shop.
                _room.Users[1].User = new MultiplayerUserProvider(match.Opponent.Id, BotShopContext, _room.Users[1].Bridge,
                    _room.Users[1].UserDesk, _scoreFeature, _gameSettingsFeature);
                _room.Users[1].Rules = new DefaultSolitaireRules(_room.Users[1].User, _scoreFeature);

                _room.Users[1].Bridge.localUser = _room.Users[1];
                _room.Users[1].UserDesk.ScoreCapacity = _room.Users[0].Rules.MaxScoreCapacity();

                _room.Users[0].User.OpponentId = _room.Users[1].User.UserId;
                _room.Users[1].User.OpponentId = _room.Users[0].User.UserId;

                // ############################## Setup proxy

                SetDeskModelProxy(_room.Users[0].User, _room.Users[1].UserDesk);
                SetDeskModelProxy(_room.Users[1].User, _room.Users[0].UserDesk);

                // First makes the match report only once, on the first non-empty winner id; the
                // server's finish result is then emitted with that winner.
                _room.Users[0].Bridge.WinnerObserver.Where(u => !string.IsNullOrEmpty(u)).First().Subscribe(u =>
                {
                    // The jokers count is reported as BombsCount, and XP is the truncated total
                    // from _collectedUserXp.
                    var matchFinished = new FinishMatch
                    {
                        MatchId = _room.Id,
                        WinnerId = u,
                        Xp = (long) _collectedUserXp,
                        BombsCount = _room.Users[0].User.JokersCount,
                        IsSolved = _room.Users[0].UserDesk.IsCompleted,
                        StepsCount = _room.Users[0].User.StepsCount
                    };
                    _matchService.FinishMatch(matchFinished).Subscribe((result) =>
                    {
                        _matchCompletedStream.OnNext(Tuple.Create(u, result));
                    });
                });

                // The bot's behaviour comes from the rule sent with the match.
                _aiServer = new AiServerEmulator(match.AiRule);
                _aiServer.CreateAiAndConnectToBridge(_room.Users[1].Bridge, 5, true);
                observer.OnNext(_room.Users[0].Bridge);
                observer.Dispose();
            });

            return observer.ToReadOnlyReactiveProperty();
        }

        /// <summary>
        /// Gives the provider a read view of the other player's desk through
        /// OpponentDeskModel.ToModelProxy.
        /// </summary>
        private void SetDeskModelProxy(MultiplayerUserProvider tarterUser, UserDeskModel userDeskModel)
        {
            tarterUser.OpponentFoundations = OpponentDeskModel.ToModelProxy(userDeskModel);
        }

        /// <summary>
        /// Moves thirteen specific cards into fixed tableau slots. Every call names a distinct card
        /// and a distinct slot, so later swaps never disturb earlier placements. The slots need
        /// tableau 6 to hold at least seven cards and tableau 4 at least five.
        /// </summary>
        private static void SetTutorialCards(StartDeskInfo info)
        {
            SetCardAtPos(info, 6, 0, CardSuits.Diamonds, CardRanks.King);
            SetCardAtPos(info, 6, 1, CardSuits.Clubs, CardRanks.King);
            SetCardAtPos(info, 6, 2, CardSuits.Spades, CardRanks.King);
            SetCardAtPos(info, 6, 3, CardSuits.Hearts, CardRanks.King);

            SetCardAtPos(info, 0, 0, CardSuits.Hearts, CardRanks.Seven);
            SetCardAtPos(info, 1, 1, CardSuits.Clubs, CardRanks.Queen);
            SetCardAtPos(info, 2, 2, CardSuits.Spades, CardRanks.Jack);
            SetCardAtPos(info, 3, 3, CardSuits.Diamonds, CardRanks.Four);
            SetCardAtPos(info, 4, 3, CardSuits.Spades, CardRanks.Six);
            SetCardAtPos(info, 4, 4, CardSuits.Diamonds, CardRanks.Ace);
            SetCardAtPos(info, 5, 5, CardSuits.Hearts, CardRanks.Nine);
            SetCardAtPos(info, 6, 6, CardSuits.Hearts, CardRanks.Ten);

            SetCardAtPos(info, 6, 5, CardSuits.Diamonds, CardRanks.Two);
        }

        /// <summary>
        /// Swaps the requested card with whatever sits in the target slot, looking first in the
        /// tableaus (Item1 is -1 when it is not there) and otherwise in the stock. Example: if the
        /// king of hearts is at tableau 2 position 1, it trades places with the card at tableau 6
        /// position 3.
        /// </summary>
        private static void SetCardAtPos(StartDeskInfo info, int targetTab, int tartgetPosInTab, CardSuits suit,
            CardRanks rank)
        {
            var cardIndex = UserDeskModel.GetCardPosAtDesk(info, suit, rank);
            var cardIndexStock = UserDeskModel.GetCardPosAtStock(info, suit, rank);
            // The target card is read before the swap so it can be written back to the requested
            // card's old position.
            var targetInfo = info.CardsAtTableaus[targetTab][tartgetPosInTab];
            if (cardIndex.Item1 != -1)
            {
                var currentTargetInfo = info.CardsAtTableaus[cardIndex.Item1][cardIndex.Item2];
                info.CardsAtTableaus[cardIndex.Item1][cardIndex.Item2] = targetInfo;
                info.CardsAtTableaus[targetTab][tartgetPosInTab] = currentTargetInfo;
            }
            else
            {
                var currentTargetInfo = info.CardsAtStock[cardIndexStock];
                info.CardsAtStock[cardIndexStock] = targetInfo;
                info.CardsAtTableaus[targetTab][tartgetPosInTab] = currentTargetInfo;
            }
        }

        private BaseCardInfo GetSurpriseCard(BaseCardInfo[] infos)
        {
            var surprizeInfos = infos.Select(x => x).Where(x => x.Suit == CardSuits.Surprise).ToArray();
            return surprizeInfos.Length == 0 ? null : surprizeInfos[Random.Range(0, surprizeInfos.Length)];
        }

        private BaseCardInfo GetRegularCard(BaseCardInfo[] infos)
        {
            var surprizeInfos = infos.Select(x => x).Where(x => x.Suit != CardSuits.Surprise).ToArray();
            return surprizeInfos[Random.Range(0, surprizeInfos.Length)];
        }
    }
}
