/*
 * Holds one tableau: its id, its type and the ordered ids of the cards on it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    public class RuntimeTableauInfo
    {
        public const int InvalidTableauId = -1;

        public readonly int tableauId;

        public readonly TableauType type;

        public readonly List<int> cards = new List<int>();

        public RuntimeTableauInfo(int tableauId, TableauType type)
        {
            this.tableauId = tableauId;
            this.type = type;
        }

        public RuntimeTableauInfo Clone()
        {
            var cloneTableau = new RuntimeTableauInfo(tableauId, type);
            // All with an always-true lambda visits every id, copying it into the clone's own
            // list, so later edits to either list do not affect the other.
            cards.All(card =>
            {
                cloneTableau.cards.Add(card);
                return true;
            });

            return cloneTableau;
        }
    }
}
