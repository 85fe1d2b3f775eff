/*
 * Shows a welcome-bonus popup and collects the bonus when the button is tapped. Awake hides the
 * popup canvas and waits for the first true IsLoaderDestroyed value, then subscribes to bonus
 * updates for _bonusTypeClientId. Each update that reports an available bonus writes the formatted
 * amount to both labels and fades the popup in. Collecting plays the effect and fades the popup
 * out after a delay.
 */
using System;
using System.Linq;
using Assets.Platform;
using Assets.Platform.InGameSettings.Scripts;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class WelcomeBonusView : MonoBehaviour {
    [Inject] private InGameSettingsModel _settings;
    [Inject] private BonusManager _bonusManager;
    [Inject] private PlatformMain _platformMain;

    [SerializeField] private Button _collectButton;
    [SerializeField] private ParticleSystem _collectEffect;
    [SerializeField] private Text _bonusAmountFade;
    [SerializeField] private TMPro.TextMeshProUGUI _bonusAmount;
    [SerializeField] private CanvasGroup _popupCanvas;
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private AudioClip _showPopup;
    [SerializeField] private AudioClip _collect;
    [Inject] private Assets.Platform.SimpleSound.Scripts.SimpleSoundHelper _soundHelper;

    [SerializeField] private string _bonusTypeClientId = "welcome";

    private void Awake() {
        // Starting at zero alpha lets ShowPopUp fade in from fully transparent.
        _popupCanvas.alpha = 0;

        _collectButton.onClick.AddListener(CollectBonus);

        // Where followed by First takes only the first true value, so the bonus subscription is
        // made once.
        _platformMain.IsLoaderDestroyed
            .Where(x => x).First()
            .Subscribe(OnPlanformInitialized);
    }

    private void OnPlanformInitialized(bool isReady) {
        Debug.Log("[WelcomeBonusView] OnPlanformInitialized");
        _bonusManager.SubscribeByBonusTypeClientId(_bonusTypeClientId)
            .Subscribe(OnBonusUpdated);
    }

    private void OnBonusUpdated(BonusWrapper bonusWrapper) {
        Debug.Log("[WelcomeBonusView] OnBonusUpdated  bonusWrapper.LeftTime=" + bonusWrapper.LeftTime);
        if (!bonusWrapper.IsBonusAvailable) {
            return;
        }
        
        // Only the first bonus item's amount is shown, with separators, so 1000 becomes "1,000".
        var s = StoreUtils.IntToStrWithSeparator((int)bonusWrapper.Bonus.Items.First().Amount);
        _bonusAmount.text = s;
        _bonusAmountFade.text = s;
        ShowPopUp();
    }

    private void CollectBonus() {
        _soundHelper.PlayCollectWelcomBonus(1.0f);
        var bonusWrapper = _bonusManager.SubscribeByBonusTypeClientId(_bonusTypeClientId);
        // Returns early when no bonus is available, so the tap sound still plays but nothing is
        // collected or hidden.
        if (!bonusWrapper.IsBonusAvailable) {
            return;
        }
        
        _bonusManager.CollectBonusById(_bonusTypeClientId);
        HidePopUp();
    }
    
    private void ShowPopUp() {
        _soundHelper.PlayWelcomePopupShow(1.0f);
        _popupCanvas.DOFade(1, 0.5f);
        // The fade runs over 0.5 s from the current alpha while the object is activated.
        _popupCanvas.gameObject.SetActive(true);
    }

    private void HidePopUp() {
        _collectEffect.Play();
        // The particle effect plays first; after one second the popup fades out over 1.5 s and is
        // deactivated when the fade completes.
        Observable
            .Timer(TimeSpan.FromSeconds(1))
            .Subscribe(_ => {
                _popupCanvas
                    .DOFade(0, 1.5f)
                    .OnComplete(() => _popupCanvas.gameObject.SetActive(false));
            });
    }
}
