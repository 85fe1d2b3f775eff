/*
 * Curves the ring scroller every frame. Each slot's first child is raised by _shiftScalar times
 * the absolute world x of the slot, so items away from x = 0 sit higher. The base Update runs
 * after the offsets are applied.
 */
using System;
using Assets.Platform.Common;
using Assets.Scripts.Models.PetSelection;
using UnityEngine;

namespace Assets.Scripts.View.Windows.PetSelection
{
    public class RingAvatarScroller : Helpers.SimpleScroller<PetAvatarIcon, PetAvatarInfo>
    {
        /// <summary>
        /// Vertical offset per unit of world x distance.
        /// </summary>
        [SerializeField] float _shiftScalar = 200f;

        protected override void Update()
        {
            foreach (var transform in scroller.content.GetChildren())
            {
                // Empty slots and slots without a first child are skipped.
                if (transform.childCount == 0)
                {
                    continue;
                }

                var child = transform.GetChild(0);

                if (child == null)
                {
                    continue;
                }

                var pos = child.localPosition;
                // For example, a slot at world x -0.5 with local y 0 and a scalar of 200 puts its
                // child at y 100. The same holds at x 0.5.
                pos.y = transform.localPosition.y + _shiftScalar * Math.Abs(transform.transform.position.x);
                child.localPosition = pos;
            }

            base.Update();
        }
    }
}
