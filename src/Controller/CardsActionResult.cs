/*
 * Holds the outcome of a card action: the result type, the source and target ids, the ids of the
 * cards involved, and whether the move was in this stock. All fields are readonly. Each
 * constructor fills more of them, and the unset ids stay at -1. Equals compares every field, and
 * ToString prints type-name/value pairs for logging.
 */
using System;
using System.Linq;

namespace Controller
{
    public class CardsActionResult
    {
        public readonly CardsActionResultType result;

        /// <summary>
        /// -1 means no source or target; only the five-argument constructor sets fromId and toId.
        /// </summary>
        public readonly int fromId = -1;

        public readonly int toId = -1;

        /// <summary>
        /// Starts empty so Equals and ToString have an array to work on for results built without
        /// card ids.
        /// </summary>
        public readonly int[] actionCardIds = new int[0];


        public readonly bool wasMoveInThisStock;

        public CardsActionResult(CardsActionResultType result)
        {
            this.result = result;
        }

        public CardsActionResult(CardsActionResultType result, int actionCardId)
        {
            this.result = result;
            actionCardIds = new[] {actionCardId};
        }

        public CardsActionResult(CardsActionResultType result, int fromId, int toId, int[] actionCardsIdses, bool wasMoveInThisStock)
        {
            this.wasMoveInThisStock = wasMoveInThisStock;
            this.result = result;
            this.fromId = fromId;
            this.toId = toId;
            actionCardIds = actionCardsIdses;
        }

        /// <summary>
        /// Card ids are compared in order, so {1,2} and {2,1} are not equal.
        /// </summary>
        public bool Equals(CardsActionResult other)
        {
            return wasMoveInThisStock == other.wasMoveInThisStock && result == other.result && fromId == other.fromId && toId == other.toId && actionCardIds.SequenceEqual(other.actionCardIds);
        }

        public override string ToString()
        {
            return "{" + result.GetType().Name + "}: {" + result + "}, " + "{" + fromId.GetType().Name + "}: {" + fromId + "}, " + "{" + toId.GetType().Name + "}: {" + toId + "}, " + "{" + actionCardIds.GetType().Name + "}: {" + string.Join(",", actionCardIds.Select(i => i.ToString()).ToArray()) + "}";
        }
    }
}
