/*
 * Window whose root transform is returned as a RectTransform, or null otherwise.
 */
using DG.Tweening;
using UnityEngine;

namespace View
{
    public class VfxWindow : WindowBase
    {
        public RectTransform GetRoot()
        {
            return transform as RectTransform;
        }
    }
}
