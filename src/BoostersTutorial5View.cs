/*
 * Last boosters step window: the next button raises OnClick, Show re-enables that button, and
 * HideVisuals turns the step window transparent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;

public class BoostersTutorial5View : BaseTutorialStepView
{
	public event Action OnClick;

	private void Start()
	{
		this.soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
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

	public void HideVisuals()
	{
		// Only the canvas group alpha changes here; the object stays active and the button keeps
		// its interactable state.
		this.stepWindow.alpha = 0f;
	}

	public override void Show()
	{
		base.Show();
		// Re-enabling here undoes any earlier SetInteractible(false) each time the step is shown.
		this.SetInteractible(true);
	}

	[SerializeField]
	private CanvasGroup stepWindow;

	[SerializeField]
	private Button OnNextButton;

	private SimpleSoundHelperKS soundHelper;
}
