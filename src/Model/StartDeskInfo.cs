/*
 * Describes the starting layout of the waste, stock, tableau and foundation piles as arrays of
 * cards. ToString dumps the layout as readable text, and the Clone extension copies it. The copy
 * is shallow: the arrays are new, but the per-pile lists and the card objects inside them are
 * shared.
 */
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    public struct StartDeskInfo
    {
        public BaseCardInfo[] CardsAtWaste;
        public BaseCardInfo[] CardsAtStock;
        public List<BaseCardInfo>[] CardsAtTableaus;
        public List<BaseCardInfo>[] CardsAtFoundation;
        
        /// <summary>
        /// Tableaus and foundations are numbered from 0, with their cards tab-indented; all four
        /// arrays must be non-null for this to run.
        /// </summary>
        public override string ToString()
        {
            return string.Format("CardsAtWaste: {0}\n\nCardsAtStock: {1}\n\nCardsAtTableaus: \n{2}\n\nCardsAtFoundation:\n{3}",
                string.Join("\n", CardsAtWaste.Select(i => i.ToString()).ToArray()),
                string.Join("\n", CardsAtStock.Select(i => i.ToString()).ToArray()),
                string.Join("\n", CardsAtTableaus.Select((i, ind) => string.Format("tableau {0}:\n{1}", ind, string.Join("\n", i.Select(c => "\t" + c.ToString()).ToArray()))).ToArray()),
                string.Join("\n", CardsAtFoundation.Select((i, ind) => string.Format("foundation {0}:\n{1}", ind, string.Join("\n", i.Select(c => "\t" + c.ToString()).ToArray()))).ToArray())
            );
        }
}

    public static class StartDeskInfoExtension
    {
        /// <summary>
        /// Array.Clone makes new arrays but reuses the same List and card objects, so adding to a
        /// tableau list of the copy also changes the original. A null foundation array stays null.
        /// </summary>
        public static StartDeskInfo Clone(this StartDeskInfo deskToClone)
        {
            return new StartDeskInfo
            {
                CardsAtWaste = (BaseCardInfo[])deskToClone.CardsAtWaste.Clone(),
                CardsAtStock = (BaseCardInfo[])deskToClone.CardsAtStock.Clone(),
                CardsAtTableaus = (List<BaseCardInfo>[])deskToClone.CardsAtTableaus.Clone(),
                CardsAtFoundation = deskToClone.CardsAtFoundation != null
                    ? (List<BaseCardInfo>[])deskToClone.CardsAtFoundation.Clone()
                    : null
            };
        }
    }
}
