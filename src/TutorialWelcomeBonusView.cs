/*
 * Presents the welcome bonus collected in the tutorial. SetBonus only stores the counts, and Show
 * reads them, so SetBonus must be called before Show. Show hides each item whose count is zero,
 * writes the "x" labels and coin amount, then fades the panel in from transparent. Hide starts the
 * coin particles and fades the panel out after a delay; the base hide runs when that fade ends.
 * Collect plays a tap sound and raises OnClick.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;
using View;

public class TutorialWelcomeBonusView : BaseTutorialStepView
{
    [SerializeField] private Button collectButton;
    [SerializeField] private Text coinsPrize;
    [SerializeField] private Text undoCountLabel;
    [SerializeField] private Text magnetCountLabel;
    [SerializeField] private Text jockerCountLabel;
    [SerializeField] private Text hintCountLabel;
    [SerializeField] GameObject undoItem;
    [SerializeField] GameObject magnetItem;
    [SerializeField] GameObject jockerItem;
    [SerializeField] GameObject hintItem;
    [SerializeField] GameObject plusSign;
    [SerializeField] private RectTransform coinsPrizeHolder;
    [SerializeField] private ParticleSystem coinsParticles;
    [SerializeField] CanvasGroup group;
    public event Action OnClick;
    private Tween fadeTween;
    /// <summary>
    /// Cached bonus values written by SetBonus and read only by Show.
    /// </summary>
    long _hintCount;
    long _undoCount;
    long _magnetCount;
    long _jockerCount;
    long _coinsReward;
    SimpleSoundHelperKS soundHelper;

    void Start()
    {
        soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
        collectButton.onClick.RemoveAllListeners();
        collectButton.onClick.AddListener(() =>
        {
            soundHelper.PlayButtonTap();
            OnClick?.Invoke();
        });

    }


    public void SetBonus(long hintCount, long undoCount, long magnetCount, long jockerCount, long coinsReward)
    {
        _hintCount = hintCount;
        _undoCount = undoCount;
        _magnetCount = magnetCount;
        _jockerCount = jockerCount;
        _coinsReward = coinsReward;
    }

    public override void Show()
    {
        base.Show();
        if (hintItem != null)
        {
            hintItem.SetActive(_hintCount != 0);
        }

        if (undoItem != null)
        {
            undoItem.SetActive(_undoCount != 0);
        }

        if (magnetItem != null)
        {
            magnetItem.SetActive(_magnetCount != 0);
        }

        if (jockerItem != null)
        {
            jockerItem.SetActive(_jockerCount != 0);
        }

        hintCountLabel.SetTextSafe("x" + _hintCount);
        undoCountLabel.SetTextSafe("x" + _undoCount);
        magnetCountLabel.SetTextSafe("x" + _magnetCount);
        jockerCountLabel.SetTextSafe("x" + _jockerCount);
        // The format groups digits into thousands and always shows at least one digit. Under an
        // English culture, 1234567 becomes "1,234,567" and 0 becomes "0".
        coinsPrize.text = String.Format("{0:##,###,##0}", _coinsReward);
        // When every item count is zero (sum ≤ 0), only coins are awarded. The plus sign is hidden
        // and the coin holder is moved to y = 145.
        if (_hintCount + _undoCount + _magnetCount + _jockerCount <= 0)
        {
            plusSign.SetActive(false);
            var anchoredPosition = coinsPrizeHolder.anchoredPosition;
            anchoredPosition.y = 145;
            coinsPrizeHolder.anchoredPosition = anchoredPosition;
        }

        // Kill(true) completes any previous fade instantly, so restarting from alpha 0 is not
        // overridden by an old tween.
        if (fadeTween != null)
        {
            fadeTween.Kill(true);
        }

        group.alpha = 0;
        fadeTween = group.DOFade(1, .5f);
    }

    public override void Hide()
    {
        if (fadeTween != null)
        {
            fadeTween.Kill(true);
        }

        fadeTween = group.DOFade(0f, .5f);
        // The 2.5-second delay keeps the panel visible while the coin particles play. The base
        // hide therefore runs three seconds after Hide is called.
        fadeTween.SetDelay(2.5f);
        coinsParticles.Play();
        fadeTween.OnComplete(() =>
        {
            base.Hide();
        });
    }
}
