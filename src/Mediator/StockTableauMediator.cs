/*
 * Stock pile mediator. Cards stop receiving raycasts while they sit in the stock, so pointer input
 * comes through the view's PointerDown and PointerUp events, which are forwarded here.
 */
using System;
using Model;
using UnityEngine;
using View;

namespace Mediator
{
    public class StockTableauMediator : TableauMediatorBase<StockTableauView>
    {
        public StockTableauMediator(StockTableauView view) : base(view)
        {
        }

        public event Action PointerDown
        {
            add { View.PointerDown += value; }
            remove { View.PointerDown -= value; }
        }

        public event Action PointerUp
        {
            add { View.PointerUp += value; }
            remove { View.PointerUp -= value; }
        }

        /// <summary>
        /// A card placed in the stock ignores raycasts; Pop restores them before the card leaves.
        /// </summary>
        protected override void Push(CardViewMediator card)
        {
            base.Push(card);
            card.SetIgnoreRaycast(true);
        }

        protected override CardViewMediator Pop()
        {
            var card = base.Pop();

            if (card != null)
            {
                card.SetIgnoreRaycast(false);
                return card;
            }

            return null;
        }

        /// <summary>
        /// Toggles only the view, so held cards stay ignored; this override also runs from the base
        /// constructor.
        /// </summary>
        public override void SetIgnoreRaycast(bool ignore)
        {
            View.IgnoreRaycast(ignore);
        }
    }
}
