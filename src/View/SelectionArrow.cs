/*
 * Arrow marker placed above or below a card. The Adjust methods pick a point in the card's local
 * rect and convert it to world space. Show and Hide fade the child Image over 0.2 seconds, and
 * Show also fires a trigger on the child Animator. The object starts inactive, and Hide
 * deactivates it after its fade.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace View
{
    public class SelectionArrow : MonoBehaviour
    {
        Tween fade;
        Image arrow;
        RectTransform rectTrans;
        Animator animator;

        private void Awake()
        {
            arrow = GetComponentInChildren<Image>();
            rectTrans = GetComponent<RectTransform>();
            animator = GetComponentInChildren<Animator>();
            gameObject.SetActive(false);
        }
        public void AdjustPositionTop(RectTransform topCard)
        {
            Vector2 pos = topCard.rect.center;
            // The point is offset from the rect center by 0.9 card heights. A 200-high card
            // centered at 0 gives y = 180, which is 80 above its top edge.
            pos.y += topCard.rect.height*0.9f;

            Vector3 testPosition = topCard.TransformPoint(pos);
            transform.position = testPosition;
        }

        public void AdjustPositionBottom(RectTransform bottomCard)
        {
            Vector2 pos = bottomCard.rect.center;
            // Below the card the offset is 0.7 heights, so the same card gives y = -140, which is
            // 40 under its bottom edge.
            pos.y -= bottomCard.rect.height * 0.7f;

            Vector3 testPosition = bottomCard.TransformPoint(pos);
            transform.position = testPosition;
        }

        public void Show(bool withDelay=false)
        {
            gameObject.SetActive(true);
            if (fade != null)
            {
                fade.Kill();
            }
            arrow.color = new Color(1,1,1,0);
            fade = arrow.DOFade(1f, .2f);
            if (withDelay)
            {
                animator.SetTrigger("ShowWithDelay");
            }
            else
            {
                animator.SetTrigger("Show");
            }
        }

        public void Hide()
        {
            if (fade != null)
            {
                fade.Kill();
            }
            fade = arrow.DOFade(0f, .2f);
            fade.OnComplete(()=>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
