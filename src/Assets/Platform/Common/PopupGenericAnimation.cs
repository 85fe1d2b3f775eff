using System;
using DG.Tweening;
using UnityEngine;

namespace Assets.Platform.Common
{
    /// <summary>
    /// Closes a popup: fades it out through a CanvasGroup while shrinking it, then deactivates it,
    /// restores its alpha and scale for the next show, and runs the callback (which may be null).
    /// </summary>
    public class PopupGenericAnimation : MonoBehaviour
    {
        [SerializeField] private float _duration = 0.3f;
        [SerializeField] private float _endScale = 0.8f;

        public void DisableWithAnimation(Action onComplete)
        {
            var cg = gameObject.GetComponentOrAdd<CanvasGroup>();
            var alpha = cg.alpha;
            var scale = transform.localScale;

            var sequence = DOTween.Sequence();
            sequence.Append(cg.DOFade(0, _duration));
            sequence.Join(transform.DOScale(scale * _endScale, _duration).SetEase(Ease.InBack));
            sequence.OnComplete(() =>
            {
                gameObject.SetActive(false);
                cg.alpha = alpha;
                transform.localScale = scale;
                onComplete.SafeInvoke();
            });
        }
    }
}
