/*
 * Fades in a tutorial window, enables its controls and then bobs an arrow; a button press plays a
 * tap sound and raises OnClick. Start hides the window and disables the controls. Show waits one
 * second, fades in over 0.5s, enables the controls and calls the base show at 1.5s, then replaces
 * sequence with an endless arrow loop. Hide kills whatever sequence holds and fades out before the
 * base hide.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LobbyTutorial1View : BaseTutorialStepView
{
    [SerializeField]
    private Transform arrowTransform;
    [SerializeField]
    private CanvasGroup stepWindow;
    [SerializeField]
    private Button OnNextButton;
    [SerializeField]
    private GameObject interactives;
    public event Action OnClick;
    Sequence sequence;
    private SimpleSoundHelperKS soundHelper;

    private void Start()
    {
        stepWindow.alpha = 0;
        SetInteractible(false);
        soundHelper = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
        OnNextButton.onClick.RemoveAllListeners();
        OnNextButton.onClick.AddListener(() =>
        {
            soundHelper.PlayButtonTap();
            OnClick?.Invoke();
        });
    }

    public void SetInteractible(bool isInteractible)
    {
        interactives.SetActive(isInteractible);
        OnNextButton.interactable = isInteractible;
    }

    public override void Hide()
    {
        // Show must have run first, since sequence is set only there; Kill(false) stops without
        // completing, so callbacks still pending in the intro do not fire.
        sequence.Kill(false);
        sequence = DOTween.Sequence();
        sequence.Append(stepWindow.DOFade(0, 0.5f)).OnComplete(() => base.Hide());
    }
    public override void Show()
    {
        gameObject.SetActive(true);
        sequence = DOTween.Sequence();
        // Captured at Show so the loop keeps returning to the arrow's original height, moving up
        // 100 local units in 1s and back in 1s.
        var startY = arrowTransform.localPosition.y;
        // Timeline: a 1s wait, a fade from 1s to 1.5s, and the callback at 1.5s as the fade ends.
        sequence.PrependInterval(1f).Append(stepWindow.DOFade(1, 0.5f)).InsertCallback(1.5f, () =>
        {
            SetInteractible(true);
            base.Show();
        }).OnComplete(() =>
        {
            sequence = DOTween.Sequence();
            sequence.Append(arrowTransform.DOLocalMoveY(startY + 100, 1f)).Append(arrowTransform.DOLocalMoveY(startY, 1f)).SetLoops(-1);
        });
    }
}
