/*
 * Slides the prize table panel in and out over a dim layer and sizes its scroll view to the
 * default leaderboard's prize count. Start records the panel's designed position as the open
 * target, moves the panel below by its height plus 20, and subscribes to leaderboard updates. It
 * also calls the handler once for any data already loaded. OnShowHideTable switches between the
 * two positions with LeanTween and reports the new state to ViewPrizesButton. IsOpened lets
 * TopListView ignore Escape while the table is open.
 */
namespace Assets.Platform.LeaderBoard.Scripts.View
{
    using Assets.Platform.SimpleSound.Scripts;
    using RenbeVik.InfinityScrollView;
    using UnityEngine;
    using Zenject;

    public class PrizesTable : MonoBehaviour
    {
        [Inject] private LeaderBoard leaderBoard;
        [SerializeField] private RectTransform content;
        [SerializeField] private CanvasGroup dimLayerCanvasGroup;
        [SerializeField] private InfinityScrollView infinityScrollView;
        [SerializeField] private ViewPrizesButton viewPrizesButton;
        [Inject] private SimpleSoundHelper simpleSoundHelper;

        private bool isOpened = false;
        private Vector3 startPosition;

        public bool IsOpened
        {
            get
            {
                return isOpened;
            }
        }

        private void Start()
        {
            dimLayerCanvasGroup.alpha = 0;

            // Must be read before the panel is moved down, because this Y is the target of the
            // open animation.
            startPosition = content.transform.localPosition;
            // For example, a 600-unit-tall panel is parked at local Y -620, the same point the
            // close animation moves it to.
            content.transform.localPosition = new Vector3(0, -content.GetHeight() - 20, 0);
            isOpened = false;
            content.gameObject.SetActive(false);

            leaderBoard.OnUpdatedEvent += Instance_OnUpdatedEventHandler;
            Instance_OnUpdatedEventHandler();
        }

        private void Instance_OnUpdatedEventHandler()
        {
            if (leaderBoard.DefaultLeaderBoard != null)
            {
                var leaderboard = leaderBoard.DefaultLeaderBoard;

                var prizeCount = leaderboard.Prizes.Count;
                // If the prize list is empty, only an error is logged and the scroll view keeps
                // its previous setup.
                if (prizeCount > 0)
                {
                    infinityScrollView.Setup(prizeCount, false);
                }
                else
                {
                    Debug.LogError("DefaultLeaderBoard prizes list is empty!!!");
                }
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (isOpened)
                    OnShowHideTable();
            }
        }

        public void OnShowHideTable()
        {
            // Cancelling any running tween first means a toggle during an animation starts the
            // opposite motion from the current position.
            LeanTween.cancel(content.gameObject);

            if (!isOpened)
            {
                content.gameObject.SetActive(true);
                simpleSoundHelper.PlayTableOpen();
                dimLayerCanvasGroup.gameObject.SetActive(true);
                LeanTween.alphaCanvas(dimLayerCanvasGroup, 1, 0.2f);
                LeanTween.moveLocalY(content.gameObject, startPosition.y, 0.5f)
                    .setEase(LeanTweenType.easeOutBack)
                    .setOnComplete(() =>
                    {
                        Debug.Log("Prize table opened...");
                    });
            }
            else
            {
                simpleSoundHelper.PlayTableClose();
                // The dim layer and the panel are deactivated only in the completion callbacks, so
                // they stay visible while fading and sliding out.
                LeanTween.alphaCanvas(dimLayerCanvasGroup, 0, 0.2f)
                         .setOnComplete(() => { dimLayerCanvasGroup.gameObject.SetActive(false); });

                LeanTween.moveLocalY(content.gameObject, -content.GetHeight() - 20, 0.5f)
                    .setEase(LeanTweenType.easeInBack)
                    .setOnComplete(() =>
                    {
                        content.gameObject.SetActive(false);
                        Debug.Log("Prize table closed...");
                    });
            }
            // The flag flips at once, not when the animation completes, so Escape or a second
            // press during the slide reverses it.
            isOpened = !isOpened;
            viewPrizesButton.OnPrizeTableOpenedOrClos(isOpened);
        }
    }
}
