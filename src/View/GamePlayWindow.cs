/*
 * Gameplay screen that exposes references to the tableau views and panels for other code to drive.
 * It also keeps one background overlay under a holder transform. SetBackgroundOverlay, or its
 * editor variant that picks a prefab by location position, first clears the holder and then
 * instantiates the new overlay there. The latest instance is tracked so OnDisable can destroy it.
 * The lobby button's clicks are offered as an event that forwards straight to the button's
 * onClick.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace View {
	public class GamePlayWindow : WindowBase {
		public DeskTableauView[] DeckTableaus;
		public FoundationTableauView[] Foundations;
		public SelectionTableauView SelectionTableau;
		public StockTableauView Stock;
		public WasteTableauView Waste;
		public StarterTableauView StarterTableau;
		public UsersPanelView UsersPanel;
		public BoosterButtonsPanel BoosterPanel;
		public TableauHighlightHolder TableauHighlightHolder;

		[SerializeField]
		Button lobbyButton;
		[SerializeField]
		Transform waitingForOpponentPanel;

        [SerializeField]
        private RectTransform backOverlayHolder;
        [SerializeField]
        private GameObject[] _backOverlaysPrefabs;
        private GameObject backOverlayInstance;

        /// <summary>
        /// Add and remove forward directly to the button's UnityEvent, so a subscriber must pass
        /// the same delegate instance to unsubscribe.
        /// </summary>
        public event UnityAction OnLobbyButtonClick
        {
            add { lobbyButton.onClick.AddListener(value); }
            remove { lobbyButton.onClick.RemoveListener(value); }
        }

        public void SetBackgroundOverlay(GameObject backOverlayPrefab)
        {
            RemovePreviousBackOverlays();
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // holder instead of preserving its world placement.
            backOverlayInstance = Instantiate(backOverlayPrefab, backOverlayHolder, false);
        }

        private void RemovePreviousBackOverlays()
        {
            // Destroys every child of the holder, not only the tracked instance. Destroy is
            // deferred until the end of the frame, so old overlays stay visible beside the new one
            // for that frame.
            foreach (Transform childTransform in backOverlayHolder)
            {
                Destroy(childTransform.gameObject); 
            }
        }

        public Vector3 LobbyButtonPosition
        {
            get
            {
                // Returns the world position of the button's first child, which other code can use
                // as a screen anchor.
                var child = lobbyButton.transform.GetChild(0);
                return child != null ? child.transform.position : Vector3.zero;
            }
        }

        private void OnDisable()
        {
            if (backOverlayInstance)
            {
                Destroy(backOverlayInstance);
            }
        }

        public void SetBackgroundOverlayEditorOnly(int locationPosition)
        {
            RemovePreviousBackOverlays();
            // locationPosition is 1-based: position 1 picks _backOverlaysPrefabs[0], position 3
            // picks index 2.
            backOverlayInstance = Instantiate(_backOverlaysPrefabs[locationPosition - 1], backOverlayHolder, false);
        }
    }
}
