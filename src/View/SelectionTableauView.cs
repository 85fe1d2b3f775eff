/*
 * Lays out a selected run of cards as a vertical column hung below a target. The two magnet
 * methods place the view at the target's top edge and store the gap that UpdateCardsPositions uses
 * between cards. Translate moves the whole column by a delta.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Model;
using UnityEngine;

namespace View
{
    public class SelectionTableauView : TableauViewBase
    {
        private float currentGap = 500;

        /// <summary>
        /// Briefly reparents to the target so (0, yMax, 10) can be set in the target's local space.
        /// It then reparents back with worldPositionStays true, which keeps the world position just
        /// reached.
        /// </summary>
        public void MagnetTo(RectTransform rectTransform, float gap)
        {
            var parent = transform.parent;
            transform.SetParent(rectTransform);
            var newPos = new Vector3(0, rectTransform.rect.yMax, 10.0f);
            transform.localPosition = newPos;
            transform.SetParent(parent, true);
            // The gap takes effect on the next UpdateCardsPositions call; before any magnet call
            // it is 500.
            currentGap = gap;
        }
        
        /// <summary>
        /// The origin comes from selectedCard, but the top edge yMax is read from rectTransform's
        /// rect.
        /// </summary>
        public void MagnetToSelectedCard(RectTransform rectTransform, float gap, RectTransform selectedCard)
        {
            var parent = transform.parent;
            transform.SetParent(selectedCard);
            var newPos = new Vector3(0, rectTransform.rect.yMax, 10.0f);
            transform.localPosition = newPos;
            transform.SetParent(parent, true);
            currentGap = gap;
        }

        public void Translate(Vector2 delta)
        {
            transform.Translate(delta);
        }

        /// <summary>
        /// Each card's local y is a fixed offset, not a running total: the first card gets minus
        /// half its height, and every later card gets minus currentGap. With a height of 140 and a
        /// gap of 30, this gives -70, -30, -30. x is reset to 0 and z is kept.
        /// </summary>
        protected override void UpdateCardsPositions(List<CardView> cardViews, ETableauUpdate updateTupe = ETableauUpdate.Default)
        {
            if (!cardViews.Any())
                return;
            var parentWidth = Size.x;
            var cardHeight = Mathf.Round(parentWidth * cardViews.First().SizeRatio);

            foreach (var cardView in cardViews)
            {
                cardView.AnimateLocalRotationTo(Quaternion.Euler(Vector3.zero));
                cardView.SetSize(new Vector2(parentWidth, cardHeight));
            }

            var cnt = cardViews.Count;
            var topShift = cardViews[0].Size.y / 2;

            for (var i = 0; i < cnt; i++)
            {
                var cardView = cardViews[i];
                var pos = cardView.transform.localPosition;
                pos.x = 0.0f;
                pos.y = -(i == 0 ? topShift : currentGap);
                cardView.AnimateLocalPositionTo(pos);
            }
        }
    }
}
