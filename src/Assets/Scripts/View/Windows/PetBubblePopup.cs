/*
 * Popup with a speech bubble. SetBubbleText slides the bubble up from one bubble-height below,
 * grows it from zero scale and fades the background to half black, all over TransitionTime with
 * DOTween. Closing, by button or Escape, fades the whole popup out through a temporary CanvasGroup
 * and then hides it.
 */
using Assets.Scripts.View.Windows.UserProfile;
using DG.Tweening;
using SRF;
using UnityEngine;
using UnityEngine.UI;
using View;

namespace Assets.Scripts.View.Windows
{
    public class PetBubblePopup : ViewBase
    {
        private const float TransitionTime = 0.3f;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private Text bubbleText;
        [SerializeField]
        private GameObject bubble;

        private SimpleSoundHelperKS soundHelper;
        public void SetBubbleText(string text)
        {
            bubbleText.gameObject.SetActive(true);
            bubbleText.text = text;
            var bubbleRect = bubble.GetComponent<RectTransform>();
            bubbleRect.localScale = Vector3.zero;
            bubbleRect.localPosition = new Vector3(0, -bubbleRect.rect.height, 0);
            background.color = new Color(0, 0, 0, 0);
            bubbleRect.DOLocalMoveY(0, TransitionTime);
            bubbleRect.DOScale(Vector3.one, TransitionTime);
            background.DOFade(0.5f, TransitionTime);
        }

        void OnEnable()
        {
            bubbleText.gameObject.SetActive(false);
            // The listener is added on each enable and removed on disable, which keeps exactly one
            // registration while the popup is visible.
            closeButton.onClick.AddListener(ClosePopup);
            soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
        }

        void OnDisable()
        {
            gameObject.RemoveComponentIfExists<CanvasGroup>();
            closeButton.onClick.RemoveAllListeners();
        }

        void Update()
        {
            if (gameObject.activeInHierarchy && Input.GetKeyDown(KeyCode.Escape))
            {
                ClosePopup();
            }
        }

        void ClosePopup()
        {
            soundHelper.PlayButtonTap();
            var cg = gameObject.AddComponent<CanvasGroup>();
            cg.DOFade(0, TransitionTime).OnComplete(() =>
            {
                // Alpha is reset before hiding, and OnDisable removes the CanvasGroup, so the next
                // showing starts opaque.
                cg.alpha = 1f;
                Hide();
            });
        }
    }
}
