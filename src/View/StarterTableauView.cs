/*
 * Adds only an accessor that returns this view's transform cast to RectTransform; the cast throws
 * if the transform is not one.
 */
using UnityEngine;

namespace View
{
    public class StarterTableauView : TableauViewBase
    {
        public RectTransform GetRoot()
        {
            return (RectTransform) transform;
        }
    }
}
