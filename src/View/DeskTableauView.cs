/*
 * Lays out one tableau column. Each card is straightened, sized to the column width with a height
 * from its aspect ratio, and tweened to a local position. When the stacked gaps would not fit the
 * rect, they all shrink by a common factor. UpdateCardsPositions forwards to UpdateCards, and
 * CurrentGap exposes the scaled face-up gap from the last layout. A static helper computes a
 * card's center offset from card counts alone.
 */
namespace View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Model;
    using UnityEngine;
    using DG.Tweening;

    public class DeskTableauView : TableauViewBase
    {

        private Vector2 oldSize;

        /// <summary>
        /// Spacing below a face-down card and below a face-up card, before scaling.
        /// </summary>
        public float ClosedCardsGap = 50f;
        public float OpenedCardsGap = 150f;

        public float CurrentGap { get; private set; }

        private void UpdateCards(List<CardView> cardViews)
        {
            if (!cardViews.Any())
            {
                return;
            }

            float cardsInTableauWidth = Size.x;
            // Every card uses the first card's ratio. For example, width 100 and ratio 1.379 give
            // a height of round(137.9) = 138.
            float cardsInTableauHeight = Mathf.Round(cardsInTableauWidth * cardViews.First().SizeRatio);

            foreach (CardView v in cardViews)
            {
                v.AnimateLocalRotationTo(Quaternion.Euler(Vector3.zero));
                v.SetSize(new Vector2(cardsInTableauWidth, cardsInTableauHeight));
            }

            float cardCenterOffset = cardsInTableauHeight / 2f;

            float columnabsoluteHeight =
                cardViews
                    .Where((v, i) => i < cardViews.Count)
                    .Sum(x => x.IsFrontSide ? OpenedCardsGap : ClosedCardsGap);

            // The coefficient is 1 when the summed gaps fit in the height left after one card;
            // otherwise the gaps shrink proportionally. For example, gaps for closed, open and
            // open cards sum to 350, and Size.y 400 leaves 262, giving a coefficient of 262/350 ≈
            // 0.749.
            float heightCoeff = 
                columnabsoluteHeight <= Mathf.Abs(Size.y - cardsInTableauHeight)
                    ? 1f
                    : (Size.y - cardsInTableauHeight) / columnabsoluteHeight;

            int cardsCount = cardViews.Count;

            CurrentGap = OpenedCardsGap * heightCoeff;

            for (int i = 0; i < cardsCount; i++)
            {
                CardView v = cardViews[i];

                Vector3 newPos = v.transform.localPosition;

                newPos.x = 0;
                
                // The first card's center sits half a card below the origin. Each later card's y
                // is one scaled gap, chosen by whether the previous card is face up, not a running
                // total. With the numbers above, the y values are -69, -37.4 and -112.3.
                newPos.y = -( i == 0
                    ? cardCenterOffset
                    : (cardViews[i - 1].IsFrontSide ? OpenedCardsGap : ClosedCardsGap) * heightCoeff);

                v.AnimateLocalPositionTo(newPos);

            }

        }

        public RectTransform GetRect()
        {
            return actionTarget;
        }

        protected override void UpdateCardsPositions(List<CardView> cardViews, ETableauUpdate updateTupe = ETableauUpdate.Default)
        {
            UpdateCards(cardViews);
        }


        /// <summary>
        /// Negative inputs are clamped to zero, and indices past the closed plus opened cards add
        /// no gap. Example: width 100, height 500, 2 closed, 3 opened, index 4. The card height is
        /// 138 and the spans are 50 + 300 = 350. Since 488 fits in 500 the coefficient is 1, so the
        /// gaps are 50+50+150+150 = 400 and the result is 400 + 69 = 469.
        /// </summary>
        public static float CalculateCardCenterGlobalOffsetY(int cardIndex, int closedCards, int openedCards, Vector2 rectWorldSize, float closedCardsGap = 50f, float openedCardsGap = 150f, float cardAspectRatio = 1.379f)
        {
            float cardHeight = Mathf.Round(rectWorldSize.x * cardAspectRatio);

            closedCards = closedCards < 0 ? 0 : closedCards;
            openedCards = openedCards < 0 ? 0 : openedCards;
            cardIndex = cardIndex < 0 ? 0 : cardIndex;

            float rangeCLosedCards = 0f;
            float rangeOpenedCards = 0f;

            if (closedCards > 0)
            {
                rangeCLosedCards = (closedCards - 1) * closedCardsGap;
            }

            if (openedCards > 0)
            {
                rangeOpenedCards = (openedCards - 1) * openedCardsGap;
            }

            float columnabsoluteHeight = rangeCLosedCards + rangeOpenedCards;

            float columnHeight = rectWorldSize.y;

            float heightCoeff = 1f;
            if (columnabsoluteHeight + cardHeight > columnHeight)
            {
                heightCoeff = columnHeight / (columnabsoluteHeight + cardHeight);
            }

            float gap = 0f;
            // Sums one gap per card above cardIndex, closed cards first.
            for (int i = 0; i < cardIndex; i++)
            {
                if (i < closedCards)
                {
                    gap += closedCardsGap;
                }
                else if(i < closedCards + openedCards)
                {
                    gap += openedCardsGap;
                }
            }

            float finalGap = gap * heightCoeff + cardHeight / 2;

            return finalGap;
        }
    }
}
