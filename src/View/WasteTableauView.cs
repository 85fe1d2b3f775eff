/*
 * Waste pile view with its own card layout. A normal update sizes the cards to the view's width
 * and fans them around a pivot. A joker update plays a sound, runs the top card's joker animation
 * toward the canvas origin, and then applies the normal layout. The public constants and totals
 * expose joker timing to other code.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Assets.Scripts;

namespace View
{
    public class WasteTableauView : TableauViewBase
    {
        public const float JokerBombFlyDuration = 0.7f;
        public const float JokerBombScaleUpDuration = 0.3f;
        public const float JokerBombExplosionDuration = 0.3f;
        public const float JokerCardScaleUpDuration = 0.5f;
        public const float JokerCardScaleUpSize = 2f;
        public const float JokerCardFloatingIdleDuration = 1f;
        public const float JokerCardScaleDownTime = 0.3f;

        private SimpleSoundHelperKS soundHelper;

        public static float JokerBombTotalDuration
        {
            get { return 1.7f; }
        }

        public static float JokerCardsTotalDuration
        {
            get { return 2.9f; }
        }


        [SerializeField]
        private Vector2 minMaxCardsRotation = new Vector2(0, 0.1f);

        [SerializeField]
        private Vector2 rotationPivot = new Vector2(.5f, 0);

        private void DefaultUpdateCardAnimation(List<CardView> cardViews, bool isDrawOnTopSortingLayer = false)
        {
            // An empty list returns here, before First() would throw.
            if (!cardViews.Any())
            {
                return;
            }

            var cardWidth = Size.x;
            // Height comes from the first card's ratio, rounded; for example, width 100 with ratio
            // 1.4 gives 140 for every card.
            var cardHeight = Mathf.Round(cardWidth * cardViews.First().SizeRatio);
            foreach (var card in cardViews)
            {
                card.SetSize(new Vector2(cardWidth, cardHeight));
            }

            var cardsCount = cardViews.Count;
            // With the default range (0, 0.1) and 4 cards, the step is 0.025 degrees.
            var rotationStepValue = (minMaxCardsRotation.y - minMaxCardsRotation.x) / cardsCount;
            var thisRect = (RectTransform) transform;
            // Pivot in local coordinates from the rect's center. For example, size (200, 300) with
            // pivot (0.5, 0) gives (0, -150), the bottom center.
            var pivotCoordinates =
                -thisRect.sizeDelta / 2 +
                Vector2.Scale(thisRect.sizeDelta, rotationPivot);

            for (var i = cardsCount - 1; i >= 0; i--)
            {
                var card = cardViews[i];
                // Card 0 gets the minimum angle, and every other card gets the same single step,
                // not a growing one.
                var angle = (i == 0 ? minMaxCardsRotation.x : rotationStepValue);
                var rotation = Quaternion.Euler(0, 0, angle);
                // Computes pivot + rotation*(-pivot), where the center lands when the card is
                // turned about the pivot instead of its own middle.
                var position = rotation * (Vector3) (-pivotCoordinates) +
                               new Vector3(pivotCoordinates.x, pivotCoordinates.y);

                card.AnimateLocalPositionTo(position);
                card.AnimateLocalRotationTo(rotation);
            }
        }

        private void Start()
        {
            // Resolved in Start, and joker updates use it.
            soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
        }

        protected override void UpdateCardsPositions(List<CardView> cardViews,
            Model.ETableauUpdate updateTupe = Model.ETableauUpdate.Default)
        {
            if (updateTupe == Model.ETableauUpdate.ByJoker)
            {
                soundHelper.PlayJokerCardReveal(1f);
                PlayJokerAnimation(cardViews);
            }
            else
            {
                DefaultUpdateCardAnimation(cardViews);
            }
        }

        private void PlayJokerAnimation(List<CardView> cardViews)
        {
            // The joker card is taken as the last card in the list.
            CardView jokerCard = cardViews.Last();

            Canvas canvas = GetComponentInParent<Canvas>();
            RectTransform canvasRect = canvas.gameObject.GetComponent<RectTransform>();

            // The canvas's local origin, converted to world space, is where the joker flies to.
            Vector3 jokerCardAboveWastePosition = canvasRect.TransformPoint(Vector2.zero);
            // The normal layout runs only in the completion callback, so the pile settles after
            // the joker animation ends.
            jokerCard.JokerAnimation(jokerCardAboveWastePosition, () => { DefaultUpdateCardAnimation(cardViews); });
        }
    }
}
