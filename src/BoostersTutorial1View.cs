/*
 * Boosters tutorial step window whose next button raises OnClick, and whose Show starts an endless
 * pulse of the footer glow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BoostersTutorial1View : BaseTutorialStepView
{
	public event Action OnClick;

	private void Start()
	{
		// Clearing the listeners first leaves this handler as the button's only one, and it raises
		// OnClick only when something has subscribed.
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
		Color col = this.footerGlow.color;
		// Alpha is set to zero so the fade starts from transparent; the Yoyo loop with -1 then
		// runs 0 to 1 to 0 once a second, forever.
		this.footerGlow.color = new Color(col.r, col.g, col.b, 0f);
		s.Append(this.footerGlow.DOFade(1f, 0.5f)).SetLoops(-1, LoopType.Yoyo);
	}

	[SerializeField]
	private UnityEngine.CanvasGroup stepWindow;

	[SerializeField]
	private UnityEngine.UI.Button OnNextButton;

	[SerializeField]
	private UnityEngine.UI.Image footerGlow;

	[SerializeField]
	private Transform arrow;
}
