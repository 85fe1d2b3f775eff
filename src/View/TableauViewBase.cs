/*
 * Base view for a pile of CardView children. The default layout resets each card to the pile
 * origin with no rotation. Every card gets the width from Size and a height from the first card's
 * ratio. The view also toggles whether its own Image receives raycasts, and places and shows the
 * top and bottom selection arrows around the first and last cards. UpdateCardsPositions is
 * virtual, so derived views can lay cards out differently.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Model;

namespace View
{
    public abstract class TableauViewBase : TriggeredViewBase
    {
        [SerializeField]
        private SelectionArrow selectionArrowTop;

        [SerializeField]
        private SelectionArrow selectionArrowBottom;

        public RectTransform EmptyCard;


        /// <summary>
        /// Looked up on first use and then cached. If the object has no Image, IgnoreRaycast does
        /// nothing.
        /// </summary>
        Image _imageRaycastTarget;
        public void IgnoreRaycast(bool ignore)
        {
            if(_imageRaycastTarget==null)
            {
                _imageRaycastTarget = GetComponent<Image>();
            }
            if (_imageRaycastTarget != null)
            {
                _imageRaycastTarget.raycastTarget = !ignore;
            }
        }

        

        internal Vector3 GetLastCardWorldCenter()
        {
            // Cards come back in hierarchy order, so the last entry is the final card. If there
            // are no cards, or the last card has no RectTransform, the pile's own position is
            // returned.
            var cards = transform.GetComponentsInChildren<CardView>();
            if (cards.Length == 0)
            {
                return transform.position;
            }
            var testRectTransform = cards[cards.Length - 1].transform as RectTransform;
            if (testRectTransform == null)
            {
                return transform.position;
            }
            return testRectTransform.TransformPoint(testRectTransform.rect.center);
        }

        public void SheduleCardsUpdate(ETableauUpdate updateTupe= ETableauUpdate.Default)
        {
            var cards = GetComponentsInChildren<CardView>().ToList();
            if (cards.Count > 0)
            {
                UpdateCardsPositions(cards,updateTupe);
            }
        }

        protected virtual void UpdateCardsPositions(List<CardView> cardViews, ETableauUpdate updateTupe = ETableauUpdate.Default)
        {
            if (!cardViews.Any())
                return;
            var width = Size.x;
            // Height keeps the first card's ratio, rounded to whole units. For example, width 100
            // and ratio 1.45 give a height of 145.
            var height = Mathf.Round(width *cardViews.First().SizeRatio);
            foreach (var cardTransform in cardViews)
            {
                cardTransform.transform.localRotation = Quaternion.Euler(Vector3.zero);
                cardTransform.transform.localPosition = Vector3.zero;
                cardTransform.SetSize(new Vector2(width, height));
            }

        }

        public void SetSelected(bool isSelected)
        {
            if(selectionArrowBottom==null || selectionArrowTop == null)
            {
                return;
            }
            if (isSelected)
            {
                // Inactive cards are included here, unlike in the layout lookup. An empty pile
                // makes First throw an InvalidOperationException.
                var cardViews = transform.GetComponentsInChildren<CardView>(true);
                RectTransform first = cardViews.First().GetRectTransform();
                RectTransform last = cardViews.Last().GetRectTransform();

                selectionArrowTop.AdjustPositionTop(first);
                selectionArrowBottom.AdjustPositionBottom(last);

                selectionArrowTop.Show();
                selectionArrowBottom.Show();

            }
            else
            {
                selectionArrowTop.Hide();
                selectionArrowBottom.Hide();
            }
        }

    }
}
