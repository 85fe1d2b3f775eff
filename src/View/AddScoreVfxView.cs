/*
 * Plays a score popup that grows in at a start point, hops up, then flies to a target while
 * shrinking, with text colour and background picked by ScoreOverlayType. At 2 s it clears its
 * text, hides the background and plays a hit particle, and the returned sequence idles one more
 * second after its last tween.
 */
namespace View
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    public class AddScoreVfxView : ViewBase
    {
        private string Text { set { effectTxt.text = value; } }

        [SerializeField]
        private Text effectTxt;
        [SerializeField]
        private Color scoreTextColor;
        [SerializeField]
        private Color xpTextColor;
        [SerializeField]
        private Color oponentTextColor;
        [SerializeField]
        private GameObject scoreTextBG;
        [SerializeField]
        private GameObject xpTextBG;
        [SerializeField]
        private GameObject oponentScoreBG;
        [SerializeField]
        private ParticleSystem revialEffect;
        [SerializeField]
        private ParticleSystem hitEffect;

        public Sequence StartAnimation(string text, Vector3 startPos, Vector3 targetPos, ScoreOverlayType type)
        {
            // Zero scale keeps the popup invisible until the first DOScale grows it.
            transform.localScale = new Vector3(0, 0, 0);
            transform.position = startPos;
            Text = text;

            scoreTextBG.SetActive(false);
            oponentScoreBG.SetActive(false);
            xpTextBG.SetActive(false);

            // Starts as the score background, so a type outside the three cases still shows one.
            GameObject back = scoreTextBG;
            switch (type)
            {
                case ScoreOverlayType.score:
                    effectTxt.color = scoreTextColor;
                    back = scoreTextBG;
                    break;
                case ScoreOverlayType.xp:
                    effectTxt.color = xpTextColor;
                    back = xpTextBG;
                    break;
                case ScoreOverlayType.oponentScore:
                    effectTxt.color = oponentTextColor;
                    back = oponentScoreBG;
                    break;
                default:
                    break;
            }
            back.SetActive(true);

            Sequence sq = DOTween.Sequence();
            sq.Insert(0, transform.DOScale(1, 0.5f));
            // The Y target is read now, before any tween runs, so it is 100 above startPos in
            // parent space.
            sq.Insert(0, transform.DOLocalMoveY(transform.localPosition.y + 100f, 0.5f).SetEase(Ease.OutBack));
            
            // AppendCallback lands at the sequence's current end, 0.5 s, once the grow and hop
            // finish.
            sq.AppendCallback(() => revialEffect.Play());
            // The flight runs from 0.7 s to 1.7 s; the shrink from 1.6 s to 2.1 s overlaps its
            // last tenth.
            sq.Insert(0.7f, transform.DOMove(targetPos, 1f).SetEase(Ease.InBack));
            sq.Insert(1.6f, transform.DOScale(0, 0.5f));

            // Runs while the shrink still has 0.1 s left.
            sq.InsertCallback(2, () =>
            {
                back.SetActive(false);
                effectTxt.text = string.Empty;
                hitEffect.Play();
            });


            // Appended after the last tween at 2.1 s, so the sequence completes at 3.1 s.
            sq.AppendInterval(1f);
            return sq;
        }
    }
}
