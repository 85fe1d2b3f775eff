/*
 * Builds a card desk from a start layout and then serves it as runtime tableaus and cards.
 * InitFromStartDesk creates the fixed piles, one desk pile per start column, and every card,
 * drawing all tableau and card ids from one shared counter so no id repeats across the two pools.
 * Cards are dealt into stock, waste, desk columns and optionally foundations, and the last card of
 * each column is opened. The update methods push change commands onto streams that views subscribe
 * to, and the clone methods return copies keyed like the live pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Model
{
    public class UserDeskModel : BaseDeskModel, IUserDeskModel {
        #region Props
        
        /// <summary>
        /// Exposes the live TableauPool dictionary itself, so edits made through it change the
        /// model.
        /// </summary>
        public Dictionary<int, RuntimeTableauInfo> Tableaus{
            get { return TableauPool; }
        }

        /// <summary>
        /// True once every non-foundation pile is empty; foundations may hold any number of cards.
        /// </summary>
        public bool IsCompleted => Tableaus.All(t => t.Value.type == TableauType.Foundation || t.Value.cards.Count == 0);

        #endregion
        #region Static

        public static UserDeskModel InitFromStartDesk(StartDeskInfo roomStartDeck) {
            var userDeskModel = new UserDeskModel();
            var indexer = new Helper.NextIdHolder();

            // Creation order fixes ids: Selection, Starter, four Foundations, Waste and Stock take
            // the first eight ids, then one Desk pile per start column.
            PushEmptyTableau(userDeskModel.TableauPool, indexer.CreateNextId(), TableauType.Selection);
            PushEmptyTableau(userDeskModel.TableauPool, indexer.CreateNextId(), TableauType.Starter);

            for (var i = 0; i < 4; i++)
                PushEmptyTableau(userDeskModel.TableauPool, indexer.CreateNextId(), TableauType.Foundation);

            var waste = PushEmptyTableau(userDeskModel.TableauPool, indexer.CreateNextId(), TableauType.Waste);
            var stock = PushEmptyTableau(userDeskModel.TableauPool, indexer.CreateNextId(), TableauType.Stock);
            var tableaus = new List<RuntimeTableauInfo>();

            for (var i = 0; i < roomStartDeck.CardsAtTableaus.Length; i++)
                tableaus.Add(PushEmptyTableau(userDeskModel.TableauPool, indexer.CreateNextId(), TableauType.Desk));

            PushCardsFromTo(roomStartDeck.CardsAtStock, stock, userDeskModel, indexer);
            PushCardsFromTo(roomStartDeck.CardsAtWaste, waste, userDeskModel, indexer);

            for (var i = 0; i < roomStartDeck.CardsAtTableaus.Length; i++) {
                PushCardsFromTo(roomStartDeck.CardsAtTableaus[i].ToArray(), tableaus[i], userDeskModel, indexer);
                
                // The last card pushed, which is the last element of the column array, is opened
                // and flagged as open from the start.
                if (tableaus[i].cards.Any()) {
                    userDeskModel.Cards[tableaus[i].cards.Last()].IsOpened = true;
                    userDeskModel.Cards[tableaus[i].cards.Last()].isOpenedFromStart = true;
                }
                // All of the column's card ids go into ClosedAtStartCards, including the one just
                // opened.
                userDeskModel.ClosedAtStartCards.AddRange(tableaus[i].cards);
            }

            var preparedFoundations =
                userDeskModel.TableauPool.Where(f => f.Value.type == TableauType.Foundation).ToArray();

            for (var i = 0; i < preparedFoundations.Length; i++) {
                var foundation = preparedFoundations[i].Value;

                // Foundations are filled only when the layout gives exactly four foundation lists;
                // the i-th non-empty list goes to the i-th foundation found in the pool.
                if (roomStartDeck.CardsAtFoundation != null && roomStartDeck.CardsAtFoundation.Length == 4 &&
                    roomStartDeck.CardsAtFoundation[i].Count > 0) {
                    PushCardsFromTo(roomStartDeck.CardsAtFoundation[i].ToArray(), foundation, userDeskModel, indexer);
                }
            }

            return userDeskModel;
        }
        
        /// <summary>
        /// Keeps array order: each card gets a new id, joins CardsPool, is appended to the pile and
        /// records the pile as its owner.
        /// </summary>
        private static void PushCardsFromTo(BaseCardInfo[] baseCardInfos, RuntimeTableauInfo runtimeTableauInfo, UserDeskModel userDeskModel, Helper.NextIdHolder indexer)
        {
            foreach (var info in baseCardInfos)
            {
                var runtimeCardInfo = new RuntimeCardInfo(indexer.CreateNextId(), info.Suit, info.Rank, info.BonusAmmount, info.BonusType, info.IsOpened);
                userDeskModel.CardsPool.Add(runtimeCardInfo.Id, runtimeCardInfo);

                runtimeTableauInfo.cards.Add(runtimeCardInfo.Id);
                runtimeCardInfo.OwnerId = runtimeTableauInfo.tableauId;
            }
        }

        private static RuntimeTableauInfo PushEmptyTableau(
		Dictionary<int, RuntimeTableauInfo>  deskTableauPool, int id, TableauType tableauType)
        {
            var tableau = new RuntimeTableauInfo(id, tableauType);
            deskTableauPool.Add(id, tableau);

            return tableau;
        }
        
        /// <summary>
        /// Searches the first seven start columns for the first card matching suit and rank and
        /// returns (column, index within column), or (-1, -1) when absent.
        /// </summary>
        public static Tuple<int, int> GetCardPosAtDesk(StartDeskInfo info, CardSuits suit, CardRanks rank) {
            for (var i = 0; i < 7; ++i) {
                var tableau = info.CardsAtTableaus[i];

                for (var j = 0; j<tableau.Count; ++j) {
                    var card = tableau[j];

                    if (card.Rank == rank && card.Suit == suit) {
                        return Tuple.Create(i, j);
                    }
                }
            }

            return Tuple.Create(-1, -1);
        }

        /// <summary>
        /// Returns the index of the first stock card matching suit and rank, or -1.
        /// </summary>
        public static int GetCardPosAtStock(StartDeskInfo info, CardSuits suit, CardRanks rank) {
            for (var i = 0; i< info.CardsAtStock.Length; ++i) {
                var card = info.CardsAtStock[i];

                if (card.Rank == rank && card.Suit == suit) {
                    return i;
                }
            }

            return -1;
        }

        #endregion
        
        #region Operations

        /// <summary>
        /// Copies each pile through its Clone method under the same key, so replacing entries in
        /// the copy leaves the live dictionary unchanged.
        /// </summary>
        public Dictionary<int, RuntimeTableauInfo> CloneTableaus() {
            var clone = new Dictionary<int, RuntimeTableauInfo>();

            foreach (var kv in Tableaus) {
                clone[kv.Key] = kv.Value.Clone();
            }

            return clone;
        }
        
        public Dictionary<int, RuntimeCardInfo> CloneCards() {
            var clone = new Dictionary<int, RuntimeCardInfo>();

            foreach (var kv in CardsPool) {
                clone[kv.Key] = kv.Value.Clone();
            }

            return clone;
        }
        
        /// <summary>
        /// Wraps the pile and update kind in a command and emits it on TableauUpdateStream for
        /// subscribers.
        /// </summary>
        public void TableauWasUpdated(RuntimeTableauInfo runtimeTableauInfo, ETableauUpdate updateType = ETableauUpdate.Default) {
            var command = new TableuUpdateCommand() {
                runtimeTableauInfo = runtimeTableauInfo,
                updateType = updateType
            };

            TableauUpdateStream.OnNext(command);
        }

        public void CardWasUpdated(RuntimeCardInfo runtimeCardInfo, ECardUpdate cardUpdate = ECardUpdate.Default) {
            var command = new CardUpdateCommand {
                runtimeCardInfo = runtimeCardInfo,
                updateType = cardUpdate
            };

            CardUpdatedStream.OnNext(command);
        }
        #endregion
    }
}
