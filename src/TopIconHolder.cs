/*
 * Shows one small icon prefab in a holder and cross-fades when it changes. Children not already
 * tweening fade out over 0.3 s and are then destroyed, while a copy of the new prefab fades in
 * from 0. Hide deactivates the holder and forgets the prefab, so the next Show builds a new copy
 * even for the same prefab.
 */
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.WebApi;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Assets.Platform.Common;

public class TopIconHolder : MonoBehaviour
{
    [SerializeField] private Transform _holder;

    private GameObject _smallIcon;

    public void Show(GameObject smallIcon)
    {
        gameObject.SetActiveSafe(true);

        // The same prefab as last time causes no new instance and no fades.
        if (_smallIcon != smallIcon)
        {
            _smallIcon = smallIcon;

            foreach (Transform child in _holder)
            {
                // Children already tweening, such as ones still fading out, are left alone.
                if (!DOTween.IsTweening(child.gameObject))
                {
                    var cg = child.GetComponent<CanvasGroup>();

                    cg.DOFade(0f, 0.3f).OnComplete(() =>
                    {
                        GameObject.Destroy(cg.gameObject);
                    });
                }
            }

            if (_smallIcon != null)
            {
                var g = GameObject.Instantiate(_smallIcon, _holder);
                // Each copy gets its own CanvasGroup, which the fade-out loop later reads from the
                // child.
                var cg = g.AddComponent<CanvasGroup>();

                if (cg != null)
                {
                    cg.alpha = 0f;
                    cg.DOFade(1f, 0.3f);
                }
            }
        }
    }

    public void Hide()
    {
        gameObject.SetActiveSafe(false);
        _smallIcon = null;
    }
}
