/*
 * First gameplay tutorial step window: the next button raises OnClick, SetInteractible toggles it,
 * and Show starts two independent endless pulses, one on the foundation glow and one on the card
 * glow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GamePlayTutorial1View : BaseTutorialStepView
{
	public event Action OnClick;

	private void Start()
	{
		// Existing listeners are removed, so only this handler runs, and it forwards to OnClick
		// only when subscribers exist.
		this.OnNextButton.onClick.RemoveAllListeners();
		this.OnNextButton.onClick.AddListener(delegate()
		{
			Debug.Log(base.gameObject.name + " OnNextBtn clicked");
			if (this.OnClick != null)
			{
				this.OnClick();
			}
		});
	}

	public void SetInteractible(bool isInteractible)
	{
		this.OnNextButton.interactable = isInteractible;
	}

	public override void Show()
	{
		base.Show();
		Sequence s = DOTween.Sequence();
		Sequence x = DOTween.Sequence();
		// Both glows are set to zero alpha before their tweens start, so each fades in from
		// transparent.
		Color col = this.foundationGlow.color;
		this.foundationGlow.color = new Color(col.r, col.g, col.b, 0f);
		Color col2 = this.cardGlow.color;
		this.cardGlow.color = new Color(col2.r, col2.g, col2.b, 0f);
		// Each glow gets its own sequence, 0.5 s per direction, looping forever with Yoyo, so the
		// two pulse side by side.
		s.Append(this.foundationGlow.DOFade(1f, 0.5f)).SetLoops(-1, LoopType.Yoyo);
		x.Append(this.cardGlow.DOFade(1f, 0.5f)).SetLoops(-1, LoopType.Yoyo);
	}

	[SerializeField]
	private UnityEngine.CanvasGroup stepWindow;

	[SerializeField]
	private UnityEngine.UI.Button OnNextButton;

	[SerializeField]
	private UnityEngine.UI.Image foundationGlow;

	[SerializeField]
	private UnityEngine.UI.Image cardGlow;

	[SerializeField]
	private UnityEngine.Transform arrow;
}
