/*
 * Wraps a selection tableau: it moves its cards by deltas and snaps them to a card using the owner
 * tableau's gap. It turns raycasts off for cards pushed in and back on when they are popped.
 */
using View;
using UnityEngine;

namespace Mediator
{
    public class SelectionTableauMediator : TableauMediatorBase<SelectionTableauView>
    {
        public SelectionTableauMediator(SelectionTableauView view) : base(view)
        {
        }

        public void MagnetToSelectedCard(CardViewMediator card, DeskTableauMediator ownerMediator,
            RectTransform targetCard)
        {
            // MagnetToSelectedCard does nothing without an owner, while MagnetTo falls back to a
            // gap of 0.
            if (ownerMediator != null)
            {
                View.MagnetToSelectedCard(card.GetRectTransform(), ownerMediator.CurrentGap, targetCard);
            }
        }

        public void MagnetTo(CardViewMediator card, DeskTableauMediator ownerMediator)
        {
            View.MagnetTo(card.GetRectTransform(), ownerMediator != null ? ownerMediator.CurrentGap : 0);
        }

        public void Translate(Vector2 delta)
        {
            View.Translate(delta);
        }

        protected override void Push(CardViewMediator card)
        {
            base.Push(card);
            // The card stops catching raycasts while held here; Pop turns it back on.
            card.SetIgnoreRaycast(true);
        }
        
        protected override CardViewMediator Pop()
        {
            var card = base.Pop();
            card.SetIgnoreRaycast(false);
            return card;
        }
    }
}
