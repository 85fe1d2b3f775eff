/*
 * Wraps a foundation tableau view and forwards its drop and pointer events. After each update that
 * leaves cards in the pool, it waits for the first card's move animation to end, then reports the
 * landing and plays the landing effect and sound.
 */
using System;
using System.Linq;
using UniRx;
using Model;
using View;
using UnityEngine.EventSystems;

namespace Mediator
{
    public class FoundationTableauMediator : TableauMediatorBase<FoundationTableauView>
    {
        public Action CardLandedHandler;

        public FoundationTableauMediator(FoundationTableauView view) : base(view)
        {
        }

        public event Action<BaseEventData> Drop
        {
            add => View.Drop += value;
            remove => View.Drop -= value;
        }

        public event Action PointerEnter
        {
            add => View.PointerEnter += value;
            remove => View.PointerEnter -= value;
        }

        public event Action PointerExit
        {
            add => View.PointerExit += value;
            remove => View.PointerExit -= value;
        }

        public override void UpdateView(RuntimeTableauInfo tableau, ETableauUpdate updateTupe = ETableauUpdate.Default)
        {
            base.UpdateView(tableau, updateTupe);

            // An empty foundation has no card to wait for.
            if (cardsPool.Count == 0)
            {
                return;
            }

            // First() takes only the first emission where the card is not animating, i.e. the end
            // of its move, and then ends the subscription; an ace gets its own landing sound.
            var card = cardsPool.ToList()[0];
            card.IsMoveAnimating.Where(cardMediator => !cardMediator.IsAnimating).First().Subscribe(cardMediator =>
            {
                if (CardLandedHandler != null)
                {
                    CardLandedHandler();
                }

                View.PlayNewCardEffect();
                if (cardMediator.Rank == CardRanks.Ace)
                {
                    soundHelper.PlayFoundationLandingAce(1f);
                }
                else
                {
                    soundHelper.PlayFoundationLanding(1f);
                }
            });
        }
    }
}
