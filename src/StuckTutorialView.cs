/*
 * Tutorial step for a stuck game. Show makes the window fully opaque at once and starts an endless
 * yoyo fade on the footer glow. Hide fades the window out over half a second, then stops the glow
 * loop and calls the base hide. The next button plays a tap sound and raises OnClick.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;
using View;

public class StuckTutorialView : BaseTutorialStepView
{
    [SerializeField] private RectTransform endGameArrowBotStuckHolder;
    [SerializeField] private Image footerGlow;
    [SerializeField] private CanvasGroup stepWindow;
    [SerializeField] private Button OnNextButton;

    public event Action OnClick;

    Sequence sequence;
    SimpleSoundHelperKS soundHelper;
    Tween glowBombTween;

    void Start()
    {
        soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
        OnNextButton.onClick.RemoveAllListeners();
        OnNextButton.onClick.AddListener(() =>
        {
            soundHelper.PlayButtonTap();
            OnClick?.Invoke();
        });
    }

    public override void Hide()
    {
        sequence.Kill();
        sequence = DOTween.Sequence();
        sequence.Append(stepWindow.DOFade(0f, .5f))
            .OnComplete(() => {
                if (glowBombTween != null)
                {
                    glowBombTween.Kill();
                }
                base.Hide(); });
    }

    public override void Show()
    {
        base.Show();
        stepWindow.alpha = 1f;
        var l = footerGlow.color;
        // Only alpha is zeroed, keeping the color's RGB, so the yoyo pulses between fully
        // transparent and opaque.
        footerGlow.color= new Color(l.r,l.g,l.b,0);
        glowBombTween=footerGlow.DOFade(1, .5f).SetLoops(-1, LoopType.Yoyo);
    }

    public void SetEndGameArrowPositionBotStuck()
    {
        
    }

    public void ResetEndGameArrowPosition()
    {
        
    }
}
