/*
 * Gameplay tutorial step window without a button. Show pulses a foundation glow and moves the card
 * glow under the Back child of a card object found by name in the scene. Hide returns the card
 * glow to this view before hiding.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GamePlayTutorial2View : BaseTutorialStepView
{
	public event Action OnClick;

	public override void Hide()
	{
		// Reparenting back first makes the glow leave the card object along with this window
		// instead of staying attached to the card.
		this.cardGlow.transform.SetParent(base.transform);
		base.Hide();
	}

	public override void Show()
	{
		base.Show();
		Color col = this.cardGlow.color;
		this.cardGlow.color = new Color(col.r, col.g, col.b, 0f);
		col = this.foundationGlow.color;
		this.foundationGlow.color = new Color(col.r, col.g, col.b, 0f);
		// If the card or its Back child is not found, the glow keeps its current parent but still
		// gets the anchors and offsets below.
		GameObject gameObject = GameObject.Find("CardView (Diamonds,Ace, None)");
		if (gameObject != null)
		{
			Transform transform = gameObject.transform.Find("Back");
			if (transform != null)
			{
				this.cardGlow.transform.SetParent(transform);
			}
		}
		// Anchors 0..1 with offsets -12 and +12 make the glow fill its parent plus 12 units on
		// each side; a 100x140 parent gives a 124x164 glow.
		this.cardGlow.rectTransform.offsetMin = new Vector2(-12f, -12f);
		this.cardGlow.rectTransform.offsetMax = new Vector2(12f, 12f);
		this.cardGlow.rectTransform.anchorMin = Vector2.zero;
		this.cardGlow.rectTransform.anchorMax = Vector2.one;
		Sequence s = DOTween.Sequence();
		Sequence s2 = DOTween.Sequence();
		s.Append(this.foundationGlow.DOFade(1f, 0.5f)).SetLoops(-1, LoopType.Yoyo);
		s2.Append(this.cardGlow.DOFade(1f, 0.5f)).SetLoops(-1, LoopType.Yoyo);
	}

	[SerializeField]
	private UnityEngine.CanvasGroup stepWindow;

	[SerializeField]
	private UnityEngine.UI.Image foundationGlow;

	[SerializeField]
	private UnityEngine.UI.Image cardGlow;

	[SerializeField]
	private UnityEngine.Transform arrow;
}
