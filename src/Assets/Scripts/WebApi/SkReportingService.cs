/*
 * Sends analytics events through an injected ReportingService, with one method per event. Each
 * event name is a section prefix joined to a suffix; for example, tutorial + "step_completed"
 * gives "tutorial/step_completed". Each payload is an anonymous object that always carries appVer
 * from Application.version. Most gameplay events also add matchId and both scores, and the
 * surprise-card and last-closed-card events use the gameplay prefix too. Zenject injects the
 * service into a field, so no method may run before injection.
 */
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using Assets.Scripts.WebApi.Models;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.WebApi
{
    public class SkReportingService
    {
        /// <summary>
        /// Each prefix ends in a slash so a suffix can be appended directly; multiple, for
        /// instance, yields "multiple/facebook_login".
        /// </summary>
        const string lobby = "lobby/";
        const string gameplay = "gameplay/";
        const string multiple = "multiple/";
        const string matching = "matching/";
        const string tutorial = "tutorial/";

        /// <summary>
        /// Zenject fills this after construction; it stays null if the object is created outside
        /// the container.
        /// </summary>
        [Inject]
        ReportingService service;

        #region Tutorial
        /// <summary>
        /// stepName is sent exactly as given, so the caller decides the step label.
        /// </summary>
        public void TutorialStep_Completed(string stepName)
        {
            service.Report(tutorial + "step_completed", new
            {
                stepName = stepName,
                appVer = Application.version
            });
        }

        /// <summary>
        /// Skipping sends only appVer, under "tutorial/tutorial_skiped".
        /// </summary>
        public void Tutorial_Skiped()
        {
            service.Report(tutorial + "tutorial_skiped", new
            {
                appVer = Application.version
            });
        }
        #endregion

        #region Lobby
        #region Location
        /// <summary>
        /// Lobby and matching events carry only locationId and appVer, with no match id or scores.
        /// </summary>
        public void Lobby_TapOnLocation(string locationId)
        {
            service.Report(lobby + "tap_on_location", new
            {
                locationId = locationId,
                appVer = Application.version
            });
        }
        #endregion
        #endregion

        #region Matching
        public void Matching_TapOnPlay(string locationId)
        {
            service.Report(matching + "tap_on_play", new
            {
                locationId = locationId,
                appVer = Application.version
            });
        }

        /// <summary>
        /// Same payload as tap_on_play; only the event name "matching/tap_on_close" tells them
        /// apart.
        /// </summary>
        public void Matching_TapOnClose(string locationId)
        {
            service.Report(matching + "tap_on_close", new
            {
                locationId = locationId,
                appVer = Application.version
            });
        }
        #endregion

        #region Gameplay
        #region Booster


        /// <summary>
        /// skuId is sent under the itemId member, and the scores under the plural names userScores
        /// and botScores.
        /// </summary>
        public void Gameplay_UserBooster(string matchId ,string skuId ,float userScore ,float botScore)
        {
            service.Report(gameplay + "user_booster", new
            {
                matchId = matchId,
                itemId = skuId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }
        #endregion

        #region MainGame
        /// <summary>
        /// Gameplay_EndGame, Gameplay_Lobby, the win and lose methods and the stuck variants share
        /// one payload shape and differ only in the event suffix.
        /// </summary>
        public void Gameplay_EndGame(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "endgame", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }


        /// <summary>
        /// Posts "gameplay/lobby" rather than using the lobby/ prefix, so the event stays grouped
        /// with the match's gameplay events.
        /// </summary>
        public void Gameplay_Lobby(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "lobby", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }

        /// <summary>
        /// The event name is "gameplay/tap_on_card". Here moveIndex is a long, and the caller
        /// supplies it together with the time since level load.
        /// </summary>
        public void GameplayMove(string matchId, int tableauId, string cardRank, string cardSuit, bool cardIsOpen, float timeSinceLevelLoaded, long moveIndex)
        {
            service.Report(gameplay + "tap_on_card", new
            {
                matchId = matchId,
                tableauId = tableauId,
                cardRank = cardRank,
                cardSuit = cardSuit,
                cardIsOpen = cardIsOpen,
                timeSinceLevelLoaded = timeSinceLevelLoaded,
                moveIndex = moveIndex,
                appVer = Application.version,
            });
        }


        /// <summary>
        /// The gain events send delta as its own member next to both scores, under
        /// "gameplay/gain_score".
        /// </summary>
        public void Gameplay_GainScore(string matchId ,float delta ,float userScore ,float botScore)
        {
            service.Report(gameplay + "gain_score", new
            {
                matchId = matchId,
                delta = delta,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }


        /// <summary>
        /// Same shape as the score gain, but sent to "gameplay/gain_xp".
        /// </summary>
        public void Gameplay_GainXP(string matchId ,float delta ,float userScore ,float botScore)
        {
            service.Report(gameplay + "gain_xp", new
            {
                matchId = matchId,
                delta = delta,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }


        /// <summary>
        /// Reports "gameplay/complete_foundation_slot" with no slot identifier, only the match id
        /// and scores.
        /// </summary>
        public void Gameplay_CompleteFoundationSlot(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "complete_foundation_slot", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }
        #endregion

        #region PopUp
        /// <summary>
        /// Decline and confirm share one payload; only the suffix leave_popup_decline or
        /// leave_popup_confirm differs.
        /// </summary>
        public void Gameplay_LeaveGamePopup_Decline(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "leave_popup_decline", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }




        public void Gameplay_LeaveGamePopup_Confirm(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "leave_popup_confirm", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }
        #endregion

        #region matchState
        /// <summary>
        /// Sent as "gameplay/match_start" with layoutId and no scores.
        /// </summary>
        public void Gameplay_NewRoundStart(string matchId, string layoutId)
        {
            service.Report(gameplay + "match_start", new
            {
                matchId = matchId,
                layoutId = layoutId,
                appVer = Application.version
            });
        }

        /// <summary>
        /// normal_win and normal_lose both carry the two scores as floats alongside matchId.
        /// </summary>
        public void Gameplay_Win(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "normal_win", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }

        public void Gameplay_Lose(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "normal_lose", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }

        /// <summary>
        /// The stuck outcomes use their own suffixes, stuck_lose and stuck_win, separate from
        /// normal_win and normal_lose, so the two kinds stay apart.
        /// </summary>
        public void Gameplay_StuckLose(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "stuck_lose", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }

        public void Gameplay_StuckWin(string matchId, float userScore, float botScore)
        {
            service.Report(gameplay + "stuck_win", new
            {
                matchId = matchId,
                appVer = Application.version,
                userScores = userScore,
                botScores = botScore,
            });
        }
        #endregion
        #endregion

        #region Multiple
        /// <summary>
        /// Facebook login sends only appVer.
        /// </summary>
        public void Multiple_FacebookLogin()
        {
            service.Report(multiple + "facebook_login", new
            {
                appVer = Application.version
            });
        }

        /// <summary>
        /// The caller's wallet dictionary is passed as is under wallet, with the event name
        /// "multiple/store_open_not_enoug_coins".
        /// </summary>
        public void Multiple_ShowStoreNotEnoughCoins(Dictionary<string ,decimal> userWallet)
        {
            service.Report(multiple + "store_open_not_enoug_coins", new
            {
                wallet = userWallet,
                appVer = Application.version
            });
        }
        #endregion

        #region SurpriseCard

        /// <summary>
        /// Despite the SurpriseCard region, the event name uses the gameplay prefix:
        /// "gameplay/surprise_card_collect_coins".
        /// </summary>
        public void SurpriseCard_Collect_Coins(string matchId ,int ammountOfCoins ,float userScore ,float botScore)
        {
            service.Report(gameplay + "surprise_card_collect_coins", new
            {
                matchId = matchId,
                appVer = Application.version,
                ammountOfCoins = ammountOfCoins,
                userScores = userScore,
                botScores = botScore,
            });
        }

        public void SurpriseCard_Collect_Booster(string matchId ,int ammount ,Model.BoosterType type ,float userScore ,float botScore)
        {
            string id = string.Empty;

            // Maps the booster type to a string id. Joker reports as "bomb", and any type not
            // listed leaves id as string.Empty.
            switch (type)
            {
                case Model.BoosterType.Hint:
                    id = "hint";
                    break;
                case Model.BoosterType.Joker:
                    id = "bomb";
                    break;
                case Model.BoosterType.Magnet:
                    id = "magnet";
                    break;
                case Model.BoosterType.Undo:
                    id = "undo";
                    break;
            }

            // ammount is sent under that spelling, next to the itemId taken from the switch.
            service.Report(gameplay + "surprise_card_collect_boosters", new
            {
                matchId = matchId,
                appVer = Application.version,
                itemId = id,
                ammount = ammount,
                userScores = userScore,
                botScores = botScore,
            });
        }
        #endregion

        /// <summary>
        /// Unlike GameplayMove, this reads the time and the move index itself. Each call consumes
        /// one MoveIndexerHelper index, which is shared with every other reader of that counter.
        /// </summary>
        public void TapOnLastClosedCard(string matchId, bool cardIsOpen ,string cardSuit ,string cardRank ,int tableauId)
        {
            service.Report(gameplay + "tap_on_last_closed_card", new
            {
                matchId = matchId,
                tableauId = tableauId,
                cardRank = cardRank,
                cardSuit = cardSuit,
                cardIsOpen = cardIsOpen,
                timeSinceLevelLoaded = Time.timeSinceLevelLoad,
                moveIndex = MoveIndexerHelper.Index,
                appVer = Application.version
            });
        }

        /// <summary>
        /// Stock taps send cardValue instead of cardSuit and take moveIndex as an int. The payload
        /// is built first, then reported as "gameplay/tap_on_card_in_stock".
        /// </summary>
        public void GameplayStockClick(string matchId, int tableauId, string cardRank, string cardValue, bool cardIsOpen, float timeSinceLevelLoaded, int moveIndex)
        {
            var data = new
            {
                matchId = matchId,
                tableauId = tableauId,
                cardRank = cardRank,
                cardValue = cardValue,
                cardIsOpen = cardIsOpen,
                timeSinceLevelLoaded = timeSinceLevelLoaded,
                moveIndex = moveIndex,
                appVer = Application.version,
            };

           
            service.Report(gameplay + "tap_on_card_in_stock", data);
        }
    }
}
