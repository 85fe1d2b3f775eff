/*
 * Shows one bonus type's panel through an Animator. In gift mode it shows the current bonus with a
 * collect button; in wait mode it shows a countdown to the next bonus; otherwise it hides the
 * panel. Bonuses arrive from a BonusManager subscription made in Awake. SetBonus only stores them
 * until Start sets isInited, and Start then replays the stored one. Each frame Update advances the
 * bonus by elapsed real time and calls UpdateUI only when the ready or wait flag changes.
 * Animation events set isInOpeningSequence and isBonusShowing, which gate the show and hide
 * triggers.
 */
using System;
using System.Linq;
using Assets.Platform;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.StoreComponent.Scripts;
using Assets.Platform.WebApi.DTO;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BonusView : MonoBehaviour
{
    [SerializeField] private Text currentBonusText;
    [SerializeField] private Text currentBonusValue;
    [SerializeField] private Text nextBonusText;
    [SerializeField] private Text nextBonusValue;
    [SerializeField] private Text nextBonusTimer;
    [SerializeField] private Button collectButton;
    [Inject] private SimpleSoundHelper soundHelper;
    [SerializeField] private string _bonusTypeClientId = "store";
    [SerializeField] private string _nextBonusTextValue = "NEXT BONUS";
    private BonusManager _bonusManager;
    private IDisposable _bonusSubscription;
    private Animator animator;

    private MetallicParticleController particleController;

    private UserBonus currentBonus;
    private float currentBonusTime;
    private bool isInOpeningSequence;
    private bool isBonusShowing;
    private bool oldIsReadyToBeShownInStore;
    private bool oldIsInWaitMode;
    private bool isInited = false;

    #region Animation events

    /// <summary>
    /// Animation events are invoked from clips by name, so renaming these methods breaks the
    /// Animator's calls.
    /// </summary>
    public void Anim_UnlockBonusOpening()
    {
        isInOpeningSequence = false;
    }

    public void Anim_BonusShow()
    {
        isBonusShowing = true;
    }

    public void Anim_BonusHide()
    {
        isBonusShowing = false;
    }

    /// <summary>
    /// Puts the speed multiplier back to normal after an instant switch and flattens the panel's
    /// vertical scale to 0.001.
    /// </summary>
    public void Anim_BonusModeSwitched()
    {
        animator.SetFloat("SwitchSpeedMultiplier", 1f);

        var rectTransform = GetComponent<RectTransform>();
        rectTransform.localScale = new Vector3(1, 0.001f, 1);
    }

    #endregion

    #region public methods

    /// <summary>
    /// The timestamp is reset even when the refresh is skipped, so Update measures elapsed time
    /// from the moment the bonus arrived.
    /// </summary>
    public void SetBonus(UserBonus bonus)
    {
        var oldBonus = currentBonus;
        currentBonus = bonus;
        currentBonusTime = Time.realtimeSinceStartup;

        // A bonus with the same BonusId does not redraw the panel; its timer and flags are left
        // for Update to pick up.
        var isSameBonus = oldBonus != null && currentBonus != null && oldBonus.BonusId == currentBonus.BonusId;
        if (!isInited || isSameBonus) return;

        if (currentBonus != null)
        {
            UpdateUI(isInOpeningSequence);

            // During the opening sequence only the start flag is set on the Animator; otherwise
            // the show trigger is fired.
            if (isInOpeningSequence)
                animator.SetBool("IsBonusAvailableOnStart", currentBonus.IsReadyToBeShownInStore());
            else
                ShowBonusPanel();
        }
        else
        {
            HideBonusPanel();
        }
    }

    public void Collect()
    {
        Debug.Log("Collect: ");
        soundHelper.PlayCollectCoinsBonus(1f);

        if (particleController != null)
            particleController.EmitParticles(0.3f);
    }

    #endregion


    private void Awake()
    {
        animator = GetComponent<Animator>();
        // Looks for the particle controller among the parent's children; Collect checks it for
        // null, since it may be absent.
        particleController = transform.parent.GetComponentInChildren<MetallicParticleController>();

        _bonusManager = PlatformInstaller.DiContainer.Resolve<BonusManager>();
        // The subscription is disposed in OnDestroy; a bonus delivered before Start is only stored
        // by SetBonus.
        _bonusSubscription = _bonusManager.SubscribeByBonusTypeClientId(_bonusTypeClientId).Subscribe(b => SetBonus(b.Bonus));
    }

    void Start()
    {
        isInited = true;
        // Replays any bonus received before Start, now that isInited lets SetBonus update the UI.
        SetBonus(currentBonus);
        collectButton.onClick.AddListener(CollectBonus);
    }

    private void OnDestroy()
    {
        _bonusSubscription?.Dispose();
        _bonusSubscription = null;
    }

    /// <summary>
    /// Update does not run while the view is disabled, so here the bonus is advanced by the time
    /// since the last stored timestamp and redrawn instantly.
    /// </summary>
    private void OnEnable()
    {
        isInOpeningSequence = false;
        isBonusShowing = false;
        animator.SetBool("IsBonusAvailableOnStart", false);

        if (currentBonus != null)
        {
            currentBonus.UpdateBonusCorrespondToTime(currentBonusTime);
            currentBonusTime = Time.realtimeSinceStartup;

            UpdateUI(true);
            animator.SetBool("IsBonusAvailableOnStart", currentBonus.IsReadyToBeShownInStore());
        }
    }

    /// <summary>
    /// Records the current ready and wait flags so that Update can detect a change, then fills
    /// either the countdown or the gift texts.
    /// </summary>
    private void UpdateUI(bool switchInstantly = false)
    {
        // A multiplier of 10 makes mode switches run ten times faster, for example on enable; 1
        // keeps normal speed.
        animator.SetFloat("SwitchSpeedMultiplier", switchInstantly ? 10f : 1f);
        oldIsReadyToBeShownInStore = currentBonus.IsReadyToBeShownInStore();
        oldIsInWaitMode = currentBonus.IsInWaitMode();

        if (currentBonus.IsReadyToBeShownInStore())
        {
            ShowBonusPanel();

            var bonusAmount = (int) currentBonus.Items.FirstOrDefault().Amount;
            if (currentBonus.IsInWaitMode())
            {
                // The mode trigger fires only when the target text is not yet active, so repeated
                // refreshes do not restart the animation.
                if (!nextBonusText.isActiveAndEnabled)
                    animator.SetTrigger("WaitMode");

                nextBonusText.text = _nextBonusTextValue;

                if (nextBonusValue != null)
                    nextBonusValue.text = StoreUtils.IntToStrWithSeparator(bonusAmount);

                var timer = currentBonus.Timer;
                // Hours is shown without padding, and minutes and seconds with two digits: a timer
                // of 1 h 5 min 9 s shows "1:05:09".
                nextBonusTimer.text = $"{timer.Hours}:{timer.Minutes:D2}:{timer.Seconds:D2}";
            }
            else
            {
                if (!currentBonusText.isActiveAndEnabled)
                    animator.SetTrigger("GiftMode");

                currentBonusText.text = currentBonus.Title;

                currentBonusValue.text = StoreUtils.IntToStrWithSeparator(bonusAmount);
                collectButton.interactable = true;
            }
        }
        else
        {
            HideBonusPanel();
        }
    }

    /// <summary>
    /// Showing is skipped during the opening sequence and while the panel is already showing, which
    /// avoids firing the trigger twice.
    /// </summary>
    private void ShowBonusPanel()
    {
        if (!isInOpeningSequence && !isBonusShowing)
            animator.SetTrigger("ShowBonus");
    }

    private void HideBonusPanel()
    {
        if (isBonusShowing)
            animator.SetTrigger("HideBonus");
    }

    void Update()
    {
        if (currentBonus != null)
        {
            // Passes the previous frame's timestamp before replacing it, so the bonus advances by
            // one frame's real time on each call.
            currentBonus.UpdateBonusCorrespondToTime(currentBonusTime);
            currentBonusTime = Time.realtimeSinceStartup;

            var readyToBeShown = currentBonus.IsReadyToBeShownInStore();
            var waitMode = currentBonus.IsInWaitMode();

            if (isInited)
            {
                // A full UpdateUI runs only on a change of mode; otherwise only the countdown text
                // is refreshed.
                if (readyToBeShown != oldIsReadyToBeShownInStore
                    || waitMode != oldIsInWaitMode)
                {
                    UpdateUI();
                }

                if (readyToBeShown && waitMode)
                {
                    var timer = currentBonus.Timer;
                    nextBonusTimer.text = $"{timer.Hours}:{timer.Minutes:D2}:{timer.Seconds:D2}";
                }
            }
        }
    }

    public void CollectBonus()
    {
        if (currentBonus == null) return;
        // The button is disabled before the checks, so repeated taps cannot collect twice. If the
        // bonus is not ready it stays disabled until UpdateUI's gift branch enables it again.
        collectButton.interactable = false;

        Debug.Log(
            $"CollectBonus Call, currentBonus == null: {currentBonus == null} !currentBonus.IsReadyToCollect(): {!currentBonus.IsReadyToCollection()} currentBonus?.Cooldown.Seconds: {currentBonus.Cooldown.Seconds}  currentBonus?.Timer.Seconds: {currentBonus.Timer.Seconds}");

        if (currentBonus == null || !currentBonus.IsReadyToCollection()) return;
        Debug.Log($"CollectBonus CollectBonusById: {_bonusTypeClientId}");

        _bonusManager.CollectBonusById(_bonusTypeClientId);
        Collect();
    }
}
