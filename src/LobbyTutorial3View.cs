/*
 * Fades in a tutorial window and raises OnClick on its own when the intro ends, so no button
 * listener is added. Start hides the window and disables the controls. Show enables the controls
 * at 1.5s. Hide fades out and calls the base hide only after Show has run.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LobbyTutorial3View : BaseTutorialStepView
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
    }

    public void SetInteractible(bool isInteractible)
    {
        interactives.SetActive(isInteractible);
        OnNextButton.interactable = isInteractible;
    }

    public override void Hide()
    {
        // Before any Show, sequence is null and Hide does nothing, not even the base hide.
        if (sequence != null)
        {
            sequence.Kill(false);
            sequence = DOTween.Sequence();
            sequence.Append(stepWindow.DOFade(0, 0.5f)).OnComplete(() => base.Hide());
        }
    }
    public override void Show()
    {
        gameObject.SetActive(true);
        sequence = DOTween.Sequence();
        var startY = arrowTransform.localPosition.y;
        sequence.PrependInterval(1f).Append(stepWindow.DOFade(1, 0.5f)).InsertCallback(1.5f, () =>
        {
            SetInteractible(true);
            base.Show();
        }).OnComplete(() =>
        {
            // Raised at the end of the intro, 1.5s after Show, with no user input.
            OnClick?.Invoke();
        });
    }
}
