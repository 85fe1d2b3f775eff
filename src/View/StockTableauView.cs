/*
 * Lays out the stock pile: it sizes every card to the tableau width, stacks them at the local
 * origin and tilts them by small z angles taken from minMaxCardsRotation.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Model;
using System.Collections.Generic;

namespace View
{
    public class StockTableauView : TableauViewBase
    {
        private IDisposable timerDisposable;

        [SerializeField]
        private Vector2 minMaxCardsRotation = new Vector2(0, 0.1f);

        protected override void UpdateCardsPositions(List<CardView> cardViews, ETableauUpdate updateTupe = ETableauUpdate.Default)
        {
            // Returning early avoids both First() on an empty list and dividing by a zero count.
            if (!cardViews.Any())
            {
                return;
            }
            var parentWidth = Size.x;
            var cardHeight = Mathf.Round(parentWidth * cardViews.First().SizeRatio);

            foreach (var cardView in cardViews)
            {
                cardView.SetSize(new Vector2(parentWidth, cardHeight));
            }

            var cnt = cardViews.Count;
            // offset is the range split by the card count. The first card gets the minimum, and
            // each later card gets offset itself rather than a growing multiple. A range of 0..0.1
            // with 4 cards gives 0, 0.025, 0.025, 0.025 degrees.
            var offset = (minMaxCardsRotation.y - minMaxCardsRotation.x) / cnt;
            for (var i = 0; i < cnt; i++)
            {
                var cardView = cardViews[i];
                var initialOffset = i == 0 ? minMaxCardsRotation.x : offset;
                var rotation = Quaternion.Euler(0.0f, 0.0f, initialOffset);
                var pos = Vector3.zero;                cardView.AnimateLocalPositionTo(pos);
                cardView.AnimateLocalRotationTo(rotation);
            }
        }
    }
}
