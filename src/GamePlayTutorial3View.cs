/*
 * Gameplay tutorial step window whose next button raises OnClick; Show bobs the arrow up and down
 * and pulses the card glow, both without end.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GamePlayTutorial3View : BaseTutorialStepView
{
	public event Action OnClick;

	private void Start()
	{
		// Old listeners are removed so this handler is the only one, and it raises OnClick only
		// when subscribers exist.
		this.OnNextButton.onClick.RemoveAllListeners();
		this.OnNextButton.onClick.AddListener(delegate()
		{
			if (this.OnClick != null)
			{
				this.OnClick();
			}
		});
	}

	public override void Show()
	{
		base.Show();
		// The arrow's current local y is the base of the bob: from y=40 it moves to 140 over one
		// second and back, repeating.
		float to = this.arrow.localPosition.y;
		Sequence s = DOTween.Sequence();
		Color col = this.cardGlow.color;
		this.cardGlow.color = new Color(col.r, col.g, col.b, 0f);
		s.Append(this.arrow.DOLocalMoveY(to + 100f, 1f, false)).SetLoops(-1, LoopType.Yoyo);
		Sequence s2 = DOTween.Sequence();
		s2.Append(this.cardGlow.DOFade(1f, 0.5f)).SetLoops(-1, LoopType.Yoyo);
	}

	[SerializeField]
	private UnityEngine.CanvasGroup stepWindow;

	[SerializeField]
	private UnityEngine.UI.Button OnNextButton;

	[SerializeField]
	private UnityEngine.UI.Image cardGlow;

	[SerializeField]
	private UnityEngine.Transform arrow;
}
