/*
 * Runs a tutorial step that highlights one card and sends ghost copies flying from it to a second
 * card. Show moves the glow image onto the Back child of a card found by name and stores the
 * glow's new parent in _cardBack. It then enlarges that card and schedules the ghost objects to
 * appear one second apart and tween to the second card's Back. Hide puts the glow back under this
 * view, resets the card's scale and destroys the Canvas and GraphicRaycaster found on _cardBack
 * before the base hide, so Show must run before Hide.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GamePlayTutorial4View : BaseTutorialStepView
{
    [SerializeField]
    private CanvasGroup stepWindow;
    [SerializeField]
    private Button OnNextButton;
    [SerializeField]
    private Image cardGlow;
    [SerializeField]
    private Transform arrow;
    public event Action OnClick;
    /// <summary>
    /// Parent of the glow after Show; if the named card or its Back is not found, this is whatever
    /// parent the glow already had.
    /// </summary>
    private Transform _cardBack;
    [SerializeField]
    private GameObject[] _cardGoust = new GameObject[3];

    public override void Hide()
    {
        cardGlow.transform.SetParent(transform);
        _cardBack.parent.localScale = Vector3.one;
        Destroy(_cardBack.gameObject.GetComponent<GraphicRaycaster>());
        Destroy(_cardBack.gameObject.GetComponent<Canvas>());
        base.Hide();
    }
    public override void Show()
    {
        foreach (GameObject item in _cardGoust)
        {
            item.SetActive(false);
        }
        var sequence = DOTween.Sequence();
        var cardAce = GameObject.Find("CardView (Hearts,Ten, None)");
        if (cardAce != null)
        {
            var back = cardAce.transform.Find("Back");
            if (back != null)
            {
                cardGlow.transform.SetParent(back);

            }
        }
        // Taken after the optional reparenting, so every later step animates whichever object now
        // holds the glow.
        _cardBack = cardGlow.transform.parent;
        foreach (GameObject item in _cardGoust)
        {
            item.SetActive(false);
            item.transform.localScale = Vector3.one * 1.2f;
            item.transform.position = _cardBack.position;
        }
        // Ghosts fly toward this Back; its position is read inside each callback, at the moment
        // that ghost starts.
        var target = GameObject.Find("CardView (Spades,Jack, None)").transform.Find("Back");
        cardGlow.rectTransform.anchorMin = Vector2.zero;
        cardGlow.rectTransform.anchorMax = Vector2.one;
        // The card grows to 1.2 over 0.5s, while its image dims to 0.7 alpha in the first 0.3s and
        // returns to 1 from 0.3s to 0.5s, so both finish together.
        sequence.Append(_cardBack.parent.DOScale(Vector3.one * 1.2f, 0.5f));
        sequence.Join(_cardBack.GetComponent<Image>().DOFade(0.7f, 0.3f));
        sequence.Insert(0.3f, _cardBack.GetComponent<Image>().DOFade(1f, 0.2f));
        for (int i = 0; i < _cardGoust.Length; i++)
        {
            var index = i;
            var cg = _cardGoust[index];
            // Ghost i appears at 1.5 + i seconds; with three ghosts that is 1.5s, 2.5s and 3.5s.
            sequence.InsertCallback(1.5f + (index * 1), () =>
            {
                cg.SetActive(true);
                var sequence0 = DOTween.Sequence();
                sequence0.Append(cg.transform.DOMoveX(target.position.x, 1.5f).SetEase(Ease.OutExpo).OnComplete(() =>
                {
                    cg.SetActive(false);
                }));
                // This Linear ease is set on sequence0 as a whole, while the X tween keeps its own
                // OutExpo, so the horizontal and vertical paths curve differently.
                sequence0.Join(cg.transform.DOMoveY(target.position.y, 1.5f)).SetEase(Ease.Linear);
                sequence0.Join(cg.transform.DOScale(Vector3.one, 1.5f));
            });
        }
        // Anchors span the parent, so these offsets make the glow 12 units larger than the card on
        // every side.
        cardGlow.rectTransform.offsetMin = new Vector2(-12f, -12f);
        cardGlow.rectTransform.offsetMax = new Vector2(12f, 12f);
        cardGlow.rectTransform.localScale = Vector3.one;
        base.Show();
        var sequenceAnim = DOTween.Sequence();
        // One cycle fades in over 0.5s and out over 0.5s, and it repeats without end.
        sequenceAnim.Append(cardGlow.DOFade(1f, .5f)).Append(cardGlow.DOFade(0f, .5f)).SetLoops(-1, LoopType.Yoyo);

    }
}
