/*
 * Marks two cards with pulsing glows during a tutorial step and passes its button's clicks on
 * through OnClick. Show moves foundationGlow onto the Back of one card found by name and cardGlow
 * onto the Back of another, makes both transparent and starts endless fades. Hide returns both
 * glows to this view before the base hide.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GamePlayTutorial5View : BaseTutorialStepView
{
    [SerializeField]
    private CanvasGroup stepWindow;
    [SerializeField]
    private Button OnNextButton;
    [SerializeField]
    private Image foundationGlow;
    [SerializeField]
    private Image cardGlow;
    [SerializeField]
    private Transform arrow;
    public event Action OnClick;

    private void Start()
    {
        OnNextButton.onClick.RemoveAllListeners();
        OnNextButton.onClick.AddListener(() =>
        {
            OnClick?.Invoke();
        });
    }
    public override void Hide()
    {
        // Returning the glows to this view keeps them from staying on the card objects once the
        // step ends; if Show found no card, the glow is already here.
        cardGlow.transform.SetParent(transform);
        foundationGlow.transform.SetParent(transform);
        base.Hide();
    }
    public override void Show()
    {
        base.Show();

        var cardAce = GameObject.Find("CardView (Diamonds,Ace, None)");
        if (cardAce != null)
        {
            var back = cardAce.transform.Find("Back");
            if (back != null)
            {
                foundationGlow.transform.SetParent(back);
                // The foundation glow is centred by position, while cardGlow is stretched over its
                // parent by anchors below.
                foundationGlow.transform.localPosition = Vector3.zero;

            }
        }
        var card2 = GameObject.Find("CardView (Diamonds,Two, None)");
        if (card2 != null)
        {
            var back = card2.transform.Find("Back");
            if (back != null)
            {
                cardGlow.transform.SetParent(back);

            }
        }

        // With the anchors set to span the parent, these offsets add a 12-unit margin around the
        // card on each side.
        cardGlow.rectTransform.offsetMin = new Vector2(-12f, -12f);
        cardGlow.rectTransform.offsetMax = new Vector2(12f, 12f);
        cardGlow.rectTransform.anchorMin = Vector2.zero;
        cardGlow.rectTransform.anchorMax = Vector2.one;

        // Alpha is zeroed first so that each Yoyo fade starts from invisible: 0 to 1 in 0.5s, then
        // back, forever.
        var color = cardGlow.color;
        cardGlow.color = new Color(color.r, color.g, color.b, 0);
        color = foundationGlow.color;
        foundationGlow.color = new Color(color.r, color.g, color.b, 0);

        var sequence = DOTween.Sequence();
        sequence.Append(cardGlow.DOFade(1f, .5f)).SetLoops(-1, LoopType.Yoyo);
        var sequenceFoundation = DOTween.Sequence();
        sequenceFoundation.Append(foundationGlow.DOFade(1f, .5f)).SetLoops(-1, LoopType.Yoyo);

    }
}
