/*
 * Shows the joined-friends reward as "friends × coins = total" with a staggered appear animation
 * and a claim button. The view reacts to IFBJoinedFriendsModel. A positive JoinedCount fills the
 * scroll list, schedules each part to fade and punch in, counts the total up and then enables
 * Claim. Claiming calls JoinedFriendsController.ClaimPrize, which clears the model. _isAnimation
 * keeps the panel visible through the particle effect until a 2.5 s timer hides it.
 */
using Assets.Platform.Common;
using Assets.Platform.InviteFriends.Scripts.Controllers;
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using DG.Tweening;
using RenbeVik.InfinityScrollView;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.InviteFriends.Scripts.View
{
    public class FBJoinedFriendsView : MonoBehaviour
    {
        [Inject] private IFBJoinedFriendsModel _joinedFriendsModel;
        [Inject] private JoinedFriendsController _joinedFriendsController;

        [SerializeField] private InfinityScrollView _infinityScrollView;
        [SerializeField] private Button _claim;
        [SerializeField] private TMPro.TextMeshProUGUI _rewardAmount;
        [SerializeField] private Text _friendsCount;
        [SerializeField] private Text _coinsPerFriend;
        [SerializeField] private GameObject _conatiner;
        [SerializeField] private ParticleSystem _claimParticle;
        [SerializeField] private CanvasGroup _friendsContainer;
        [SerializeField] private CanvasGroup _multiplyContainer;
        [SerializeField] private CanvasGroup _coinsContainer;
        [SerializeField] private CanvasGroup _equalsContainer;
        [SerializeField] private CanvasGroup _totalContainer;

        /// <summary>
        /// While true, count changes do not toggle the container. This covers the drop to 0 that
        /// ClaimPrize causes.
        /// </summary>
        private bool _isAnimation;

        /// <summary>
        /// Coins per friend times friend count, so 3 friends at 100 coins give 300.
        /// </summary>
        private float TotalPrize => Convert.ToSingle(_joinedFriendsModel.CoinsPerUser.Value * _joinedFriendsModel.JoinedCount.Value);

        private void Awake()
        {
            _conatiner.SetActive(false);
        }

        private void Start()
        {
            Reset();
            _claim.onClick.AddListener(OnClaimClick);
            // Both subscriptions fire immediately with the current values.
            _joinedFriendsModel.JoinedCount.Subscribe(UpdateFriendsCount);
            _joinedFriendsModel.CoinsPerUser.Subscribe(_ => UpdateView());
        }

        private void UpdateFriendsCount(int joinedCount)
        {
            // A count of zero hides the panel and stops here, which skips the list setup and
            // animations.
            var show = joinedCount > 0;
            if (!_isAnimation)
            {
                _conatiner.SetActive(show);
            }

            if (!show) return;

            _infinityScrollView.Setup(joinedCount, true);
            _infinityScrollView.InternalReload(true);

            // Timeline in seconds: friends at 0.5, multiply at 1, coins at 1.5, equals at 2 and
            // total at 2.3. The second argument sets the punch size.
            PlayAppearAnimation(_friendsContainer, 0.5f, 0.5f);
            PlayAppearAnimation(_multiplyContainer, 1f, 1f);
            PlayAppearAnimation(_coinsContainer, 0.5f, 1.5f);
            // When the equals sign finishes, the total counts up from 0 to TotalPrize over 0.5 s.
            PlayAppearAnimation(_equalsContainer, 1f, 2f, () =>
            {
                var current = 0f;
                DOTween.To(() => current, setter =>
                {
                    current = setter;
                    _rewardAmount.text = TextTools.LongToStr((decimal)setter, false);
                }, TotalPrize, 0.5f);
            });
            // Claim becomes clickable only after the last part has appeared.
            PlayAppearAnimation(_totalContainer, 0.5f, 2.3f, () => _claim.interactable = true);

            UpdateView();
        }

        private void OnClaimClick()
        {
            _isAnimation = true;
            _claimParticle.Play();
            // Disabled right away so the reward cannot be claimed twice during the effect.
            _claim.interactable = false;
            _joinedFriendsController.ClaimPrize();
            // 2.5 s gives the particles time to play before the panel is hidden.
            Observable.Timer(TimeSpan.FromSeconds(2.5)).Subscribe(_ =>
            {
                _isAnimation = false;
                _conatiner.SetActive(false);
            });
        }

        private void UpdateView()
        {
            _friendsCount.SetTextSafe(_joinedFriendsModel.JoinedCount.Value.ToString());
            _coinsPerFriend.SetTextSafe(TextTools.LongToStr(_joinedFriendsModel.CoinsPerUser.Value, false));
        }

        private void Reset()
        {
            // Every part starts invisible and Claim starts disabled, so the appear sequence begins
            // from blank.
            _claim.interactable = false;
            _friendsContainer.alpha = 0.0f;
            _multiplyContainer.alpha = 0.0f;
            _coinsContainer.alpha = 0.0f;
            _equalsContainer.alpha = 0.0f;
            _totalContainer.alpha = 0.0f;
            _friendsCount.SetTextSafe(string.Empty);
            _coinsPerFriend.SetTextSafe(string.Empty);
            _rewardAmount.text = string.Empty;
        }

        /// <summary>
        /// After the delay, the item fades in over 0.2 s and punches its scale by the given amount
        /// for 0.5 s. The callback runs when the punch completes.
        /// </summary>
        private static void PlayAppearAnimation(CanvasGroup item, float punch, float delay, Action callBack = null)
        {
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(_ =>
            {
                item.DOFade(1.0f, 0.2f);
                item.transform.DOPunchScale(new Vector3(punch, punch, punch), 0.5f, 1, 1f).OnComplete(() => { callBack?.Invoke(); });
            });
        }
    }
}
