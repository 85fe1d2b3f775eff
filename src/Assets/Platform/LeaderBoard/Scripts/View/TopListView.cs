/*
 * Shows the default leaderboard's ranking list, its title and description, and the current user's
 * own score row, and slides the whole view up and down. On every leaderboard update it sets up the
 * scroll view for the number of scores. It scrolls back to the top when the leaderboard id
 * changes, and it resizes the scroll area depending on whether the bottom panel is shown.
 * LeaderBoardHolder activates the view and positions it before calling OnShowHide; closing slides
 * it down and deactivates it. Escape closes the view only while the child PrizesTable is closed,
 * because that table handles Escape itself.
 */
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using RenbeVik.InfinityScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.LeaderBoard.Scripts.View
{
    public class TopListView : MonoBehaviour
    {
        [Inject] private LeaderBoard leaderBoard;
        [SerializeField] private InfinityScrollView infinityScrollView;
        [SerializeField] private LeaderboardScoreItemView currentUserScorePanel;
        [SerializeField] private Text titleText;
        [SerializeField] private TextMeshProUGUI titleTextMeshPro;
        [SerializeField] private Text descriptionText;
        [SerializeField] private TextMeshProUGUI descriptionMeshPro;
        [SerializeField] private GameObject bottomPanel;
        /// <summary>
        /// Used as the scroll rect's top offset in both layouts; _offsetMin is used as its bottom
        /// offset only when the bottom panel is shown.
        /// </summary>
        [SerializeField] private float _offsetMax = -388;
        [SerializeField] private float _offsetMin = 220;
        [Inject] private SimpleSoundHelper simpleSoundHelper;

        private bool isOpened = false;
        private bool isInfinityScrollViewSetuped = false;
        private LeaderboardViewModel currentLeaderBoard = null;
        private PrizesTable prizesTable;

        private void Awake()
        {
            // Passing true includes inactive children, so the table is found even when its
            // GameObject is inactive.
            prizesTable = this.GetComponentInChildren<PrizesTable>(true);
        }

        void Start()
        {
            leaderBoard.OnUpdatedEvent += Instance_OnUpdatedEventHandler;
            Instance_OnUpdatedEventHandler();
        }

        private void Instance_OnUpdatedEventHandler()
        {
            if (leaderBoard.DefaultLeaderBoard != null)
            {
                // Only a switch to a different leaderboard id scrolls back to the top; refreshing
                // the same leaderboard keeps the user's scroll position.
                if (currentLeaderBoard != null && currentLeaderBoard.Id != leaderBoard.DefaultLeaderBoard.Id)
                {
                    isInfinityScrollViewSetuped = false;
                    infinityScrollView.content.anchoredPosition = Vector2.zero;
                    Debug.Log("Re-setup current leaderboard list...".ToColorGreen());
                }

                currentLeaderBoard = leaderBoard.DefaultLeaderBoard;

                int scoresCount = currentLeaderBoard.Scores.Count;
                if (scoresCount > 0)
                {
                    infinityScrollView.Setup(scoresCount, true);
                    infinityScrollView.InternalReload();
                }
                else
                {
                    Debug.LogError("DefaultLeaderBoard is empty!!!");
                }
                if (titleText != null)
                    titleText.text = currentLeaderBoard.Title;
                if (descriptionText != null)
                    descriptionText.text = currentLeaderBoard.Description;
                if (titleTextMeshPro != null)
                    titleTextMeshPro.text = currentLeaderBoard.Title;
                if (descriptionMeshPro != null)
                    descriptionMeshPro.text = currentLeaderBoard.Description;

                // The own-score panel is a LeaderboardScoreItemView filled directly from the
                // model, with no scroll index.
                currentUserScorePanel.UpdateFromScoreDTO(leaderBoard.DefaultLeaderBoardCurrentUserScores);

                var rect = infinityScrollView.GetComponent<RectTransform>();

                // The horizontal offsets are set to half the current width on each side, so a
                // width of 800 gives -400 and 400; only the vertical offsets differ between the
                // two layouts.
                var w = rect.GetWidth();

                // A leaderboard whose Period is not Ever shows the bottom panel and raises the
                // list's bottom edge by _offsetMin (220 by default); an Ever leaderboard hides the
                // panel and sets the bottom offset to 0.
                if (currentLeaderBoard.Period != Period.Ever)
                {
                    bottomPanel.SetActive(true);

                    rect.offsetMin = new Vector2(-w / 2, _offsetMin);
                    rect.offsetMax = new Vector2(w / 2, _offsetMax);
                }
                else
                {
                    bottomPanel.SetActive(false);

                    rect.offsetMin = new Vector2(-w / 2, 0);
                    rect.offsetMax = new Vector2(w / 2, _offsetMax);
                }
            }
        }

        public void OnCloseButtonPress()
        {
            simpleSoundHelper.PlayButtonTap();
            OnShowHide();
        }

        public void OnShowHide()
        {
            // Cancelling first means a press during the slide starts the opposite tween from the
            // current position.
            LeanTween.cancel(gameObject);

            if (!isOpened)
            {
                simpleSoundHelper.PlayTableOpen();
                LeanTween.moveLocalY(gameObject, 0, 0.5f)
                        .setEase(LeanTweenType.easeOutBack)
                        .setOnComplete(() =>
                        {
                            Debug.Log("LB TOP list opened...");
                        });
            }
            else
            {
                simpleSoundHelper.PlayTableClose();
                // Closing moves the view down by its own height, which is the opposite side from
                // where LeaderBoardHolder places it before opening, and deactivates it on
                // completion.
                LeanTween.moveLocalY(gameObject, -GetComponent<RectTransform>().GetHeight(), 0.5f)
                    .setEase(LeanTweenType.easeInBack)
                    .setOnComplete(() =>
                    {
                        Debug.Log("LB TOP list closed...");
                        gameObject.SetActive(false);
                    });
            }

            // Flipped at once, so Escape handling in Update follows the new state even while the
            // tween is still running.
            isOpened = !isOpened;
        }

        private void Update()
        {
            if (isOpened && !prizesTable.IsOpened)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                    OnCloseButtonPress();
            }
        }
    }
}
