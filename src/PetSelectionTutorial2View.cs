/*
 * Fades in a tutorial window at once, enables its controls later, then bobs an arrow, and raises
 * OnClick on button press. Start hides the window and disables the controls. Show replaces
 * sequence with the endless arrow loop when the intro completes. Hide kills whichever sequence is
 * current and fades out before the base hide, so it must follow Show.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PetSelectionTutorial2View : BaseTutorialStepView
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
        // Kill(false) skips completion, so an intro stopped here never starts the arrow loop or
        // enables the controls.
        sequence.Kill(false);
        sequence = DOTween.Sequence();
        sequence.Append(stepWindow.DOFade(0, 0.5f)).OnComplete(() => base.Hide());
    }
    public override void Show()
    {
        gameObject.SetActive(true);
        sequence = DOTween.Sequence();
        var startY = arrowTransform.localPosition.y;
        // With no wait, the fade runs from 0s to 0.5s, but the callback at 1.5s lengthens the
        // intro, so the controls turn on a full second after the window is visible.
        sequence.PrependInterval(0f).Append(stepWindow.DOFade(1, 0.5f)).InsertCallback(1.5f, () =>
        {
            SetInteractible(true);
            base.Show();
        }).OnComplete(() =>
        {
            sequence = DOTween.Sequence();
            // The arrow rises 100 local units above the height taken at Show over 1s, returns over
            // 1s, and repeats without end.
            sequence.Append(arrowTransform.DOLocalMoveY(startY + 100, 1f)).Append(arrowTransform.DOLocalMoveY(startY, 1f)).SetLoops(-1);
        });
    }
}
