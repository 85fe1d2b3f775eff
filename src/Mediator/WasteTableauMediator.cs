/*
 * Waste pile mediator that forwards the view's pointer events and otherwise keeps the base push
 * and pop behaviour.
 */
using System;
using Model;
using UnityEngine;
using View;

namespace Mediator
{
    public class WasteTableauMediator : TableauMediatorBase<WasteTableauView>
    {
        public WasteTableauMediator(WasteTableauView view) : base(view)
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
        /// These overrides only call the base, so waste cards keep receiving raycasts, unlike stock
        /// cards.
        /// </summary>
        protected override void Push(CardViewMediator card)
        {
            base.Push(card);
        }

        protected override CardViewMediator Pop()
        {
            var card = base.Pop();

            return card;
        }


    }
}
