/*
 * Places a "-cost" label at a world position and returns a DOTween sequence that fades it in while
 * it rises, drifts it higher, then fades it out.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using View;

public class BoosterPurchaseVFXView : ViewBase
{
    [SerializeField]
    private Text costText;

    public Sequence StartAnimation(Vector3 pos, int cost)
    {
        Transform trans = transform;
        CanvasGroup canvasFadeChanger = GetComponent<CanvasGroup>();
        costText.text = string.Format("-{0}", cost);
        trans.position = pos;

        var seq = DOTween.Sequence();
        seq.Insert(0, canvasFadeChanger.DOFade(1f, 0.5f));
        seq.Insert(0, trans.DOLocalMoveY(trans.localPosition.y + 70f, 0.5f));
        // Both move targets read localPosition while the sequence is built, so +120 is measured
        // from the start: the label rises 70 in 0.5 s, then 50 more over 2 s.
        seq.Insert(0.5f, trans.DOLocalMoveY(trans.localPosition.y + 120f, 2f));
        seq.Insert(1.5f, canvasFadeChanger.DOFade(0f, 0.5f));

        return seq;
    }
}
