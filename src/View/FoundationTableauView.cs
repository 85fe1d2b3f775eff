/*
 * Lays out a foundation pile: every card is animated to the pile's local origin with no rotation
 * and sized to the tableau's width. It also plays an optional particle effect for a newly placed
 * card.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Model;
using UnityEngine;
using Utils;

namespace View
{
    public class FoundationTableauView : TableauViewBase
    {
        [SerializeField]
        private ParticleSystem newCardEfffect;
        /// <summary>
        /// Expects at least one card, because First() throws on an empty list. Height is width
        /// times the card's SizeRatio, rounded to whole units; for example, a width of 100 and a
        /// ratio of 1.4 give 140.
        /// </summary>
        protected override void UpdateCardsPositions(List<CardView> cardViews, ETableauUpdate updateTupe = ETableauUpdate.Default)
        {
            var parentWidth = Size.x;
            var cardHeight = Mathf.Round(parentWidth * cardViews.First().SizeRatio);
            
            for (var i = 0; i < cardViews.Count; i++)
            {
                var cardView = cardViews[i];
                cardView.AnimateLocalRotationTo(Quaternion.Euler(Vector3.zero));
                cardView.AnimateLocalPositionTo(Vector3.zero);
                cardView.SetSize(new Vector2(parentWidth, cardHeight));
            }
            
            Log.D("Foundation updated");
        }

        public void PlayNewCardEffect()
        {
            if (newCardEfffect != null)
                newCardEfffect.Play();
        }
    }
}
