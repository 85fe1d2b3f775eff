/*
 * Fades a popup in or out over 0.3 seconds by tweening a CanvasGroup's alpha with DOTween. If the
 * object has no CanvasGroup, one is added. An optional callback runs when the tween completes.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Assets.Platform.Common
{
    public static class PopupTransitions
    {
        public static void FadeOutTransition(GameObject gameObject, Action onComplete)
        {
            var cg = gameObject.GetComponent<CanvasGroup>();
            if (cg == null)
            {
                cg = gameObject.AddComponent<CanvasGroup>();
            }

            // Alpha is set to fully opaque first so the fade always runs the whole way from 1 to
            // 0, whatever value an earlier tween left.
            cg.alpha = 1;

            cg.DOFade(0, 0.3f).OnComplete(() =>
            {
                if (onComplete != null)
                    onComplete();
            });
        }

        public static void FadeInTransition(GameObject gameObject, Action onComplete)
        {
            var cg = gameObject.GetComponent<CanvasGroup>();
            if (cg == null)
            {
                cg = gameObject.AddComponent<CanvasGroup>();
            }
            cg.alpha = 0f;

            cg.DOFade(1, 0.3f).OnComplete(() =>
            {
                if (onComplete != null)
                    onComplete();
            });
        }
    }
}
