/*
 * Runs one tutorial step. The step window starts invisible and inert. Show waits one second, fades
 * the window in, and at 1.5 seconds enables the next button and the interactive objects. It then
 * bobs the arrow up and down forever. Hide kills the running sequence and fades the window out
 * before calling the base hide. Clicking next plays a tap sound and raises OnClick.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;
using View;

public class PetSelectionTutorial3View : BaseTutorialStepView
{
    [SerializeField] private Transform arrowTransform;
    [SerializeField] private CanvasGroup stepWindow;
    [SerializeField] private Button OnNextButton;
    [SerializeField] private GameObject interactives;

    public event Action OnClick;

    /// <summary>
    /// Holds whichever sequence is playing. Show and Hide both replace it, and Hide kills it first
    /// so the endless arrow loop stops.
    /// </summary>
    private Sequence sequence;
    SimpleSoundHelperKS soundHelper;

    void Start()
    {
        stepWindow.alpha = 0; 
        SetInteractible(false);
        soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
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
        sequence.Kill();
        sequence = DOTween.Sequence();
        sequence.Append(stepWindow.DOFade(0f, .5f))
            .OnComplete(() => { base.Hide(); });
    }

    public override void Show()
    {
        base.gameObject.SetActive(true);
        sequence = DOTween.Sequence();
        // Captured before any tweening, so the bob always returns to the same spot. For example,
        // 20 goes to 120 and back, each leg taking one second.
        float startY = arrowTransform.localPosition.y;
        sequence.PrependInterval(1f).Append(stepWindow.DOFade(1f, .5f)).InsertCallback(1.5f, () =>
        {
            SetInteractible(true);
            base.Show();
        }).OnComplete(() =>
        {
            sequence = DOTween.Sequence();
            sequence.Append(arrowTransform.DOLocalMoveY(startY + 100, 1)).Append(arrowTransform.DOLocalMoveY(startY, 1)).SetLoops(-1);
        });

    }
}
