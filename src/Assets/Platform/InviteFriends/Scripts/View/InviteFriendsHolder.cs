/*
 * Drives a slide-in invite-friends panel backed by the injected friends model. Start wires the
 * close, invite, select-all and search controls, parks the panel above its rest position, and
 * subscribes to the model so the list, the empty-state marker and the selected counter follow its
 * changes. OnShowHide alternates between opening and closing, tracked by isOpened. Close and
 * invite clicks are only forwarded as events, and search text is republished through SearchBarText
 * for a listener to filter with.
 */
namespace Assets.Platform.InviteFriends.Scripts.View
{
	using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
	using Assets.Platform.SimpleSound.Scripts;
	using RenbeVik.InfinityScrollView;
	using System;
	using System.Linq;
	using TMPro;
	using UniRx;
	using UnityEngine;
	using UnityEngine.UI;
	using Zenject;
	public class InviteFriendsHolder : MonoBehaviour
	{
		[SerializeField]
		private GameObject _content;

		[SerializeField]
		private Button _buttonClose;

		[SerializeField]
		private Button _buttonInvite;

		[SerializeField]
		private TextMeshProUGUI _titleText;

		[SerializeField]
		private Text _descriptionText;

		[SerializeField]
		private Text _selectedFriendsText;

		[SerializeField]
		private InputField _searchBarText;

		[SerializeField]
		private InfinityScrollView _infinityScrollView;

		[SerializeField]
		private Toggle _selectAllToggle;

		[SerializeField]
		private GameObject _noFriends;

		[Inject]
		private SimpleSoundHelper _simpleSoundHelper;

		[Inject]
		private IFBFriendsModel _fbFriendsModel;

		private bool isOpened;
		private readonly ReactiveProperty<string> _searchBarValue = new ReactiveProperty<string>();

		public IReadOnlyReactiveProperty<string> SearchBarText { get { return this._searchBarValue; } }

		public event Action OnCloseClickEvent;
		public event Action OnInviteClickEvent;
		public event Action<bool> OnNeedShowHideDimmLayer;

		private void Start()
		{
			this._buttonClose.onClick.AddListener(this.OnCloseClick);
			this._buttonInvite.onClick.AddListener(this.OnInviteClick);
			this._selectAllToggle.onValueChanged.AddListener(this.OnSelectAllToggleValueChanged);
			this._searchBarText.onValueChanged.AddListener(this.OnSearchBarTextValueChanged);
			// Places the panel one height above y=0, so the first open slides it down; after a
			// close it sits one height below, so later opens slide it up.
			this._content.transform.localPosition = new Vector3(0f, this._content.GetComponent<RectTransform>().GetHeight(), 0f);
			// Null collections are skipped; otherwise the scroll view is resized to the friend
			// count and reloaded. The empty-state object is optional.
			this._fbFriendsModel.OnCollectionChanged.Where(x => x != null).Subscribe(friends =>
			{
				int friendsCount = friends.Count();
				if (this._noFriends != null)
				{
					this._noFriends.SetActive(friendsCount <= 0);
				}
				this._infinityScrollView.Setup(friendsCount);
				this._infinityScrollView.InternalReload();
			});
			// Both streams feed UpdateUiElements, which ignores the pushed value and rereads both
			// counts from the model.
			this._fbFriendsModel.Count.Subscribe(this.UpdateUiElements);
			this._fbFriendsModel.SelectedCount.Subscribe(this.UpdateUiElements);
		}

		public void OnShowHide()
		{
			// Stops any tween still running on the panel, so a quick reopen is not fought by a
			// pending close.
			LeanTween.cancel(this._content);
			if (!this.isOpened)
			{
                // Turning the toggle on reaches the model only if it was off, so each open selects
                // all friends unless select-all is already on.
                _selectAllToggle.isOn = true;
                this._simpleSoundHelper.PlayTableOpen();
                this._content.SetActive(true);
				LeanTween.moveLocalY(this._content, 0f, 0.5f).setEase(LeanTweenType.easeOutBack);
			}
			else
			{
				this._simpleSoundHelper.PlayTableClose();
				// Slides the panel one height below rest and deactivates it only once the tween
				// finishes.
				LeanTween.moveLocalY(this._content, -this._content.GetComponent<RectTransform>().GetHeight(), 0.5f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
				{
					this._content.SetActive(false);
				});
			}
			// The flag flips at once, not when the tween ends, so a second call mid-animation
			// reverses direction.
			this.isOpened = !this.isOpened;
		}

		public void SetTextData(string fbInviteTitle, string fbInviteDescription)
		{
			this._titleText.text = fbInviteTitle;
			this._descriptionText.text = fbInviteDescription;
		}

		private void OnSearchBarTextValueChanged(string text)
		{
			this._searchBarValue.Value = text;
		}

		private void UpdateUiElements(int ignoreThisParam = 0)
		{
			this._buttonInvite.interactable = this._fbFriendsModel.SelectedCount.Value > 0;
			// Rich text with the count enlarged by 10 points; font size 20, 3 of 10 selected gives
			// "<size=30><b><color=#FFF879FF>3 / </color>10</b></size> SELECTED FRIENDS".
			this._selectedFriendsText.text =
				"<size="+(this._selectedFriendsText.fontSize+10)+"><b>" +
				"<color=#FFF879FF>" + this._fbFriendsModel.SelectedCount.Value + " / </color>" +
				this._fbFriendsModel.Count.Value + "</b></size> SELECTED FRIENDS";
		}

		private void OnSelectAllToggleValueChanged(bool value)
		{
			this._fbFriendsModel.MarkAsSelectedOrDeselectedAll(value);
		}

		private void OnInviteClick()
		{
			if (this.OnInviteClickEvent != null)
			{
				this.OnInviteClickEvent();
			}
		}

		private void OnCloseClick()
		{
            if (this.OnCloseClickEvent != null)
            {
                this.OnCloseClickEvent();
            }
        }
	}
}
