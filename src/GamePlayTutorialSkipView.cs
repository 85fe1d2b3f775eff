/*
 * Serves as a skip control for the tutorial. Each press plays the tap sound and raises OnClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GamePlayTutorialSkipView : BaseTutorialStepView
{

    [SerializeField]
    private Button SkipButton;
    public event Action OnClick;
    private SimpleSoundHelperKS soundHelper;

    private void Awake()
    {
        Debug.Log("sdsd");
    }
    private void Start()
    {
        // The click listener uses this helper, so it must resolve here before the first press.
        soundHelper = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
        SkipButton.onClick.RemoveAllListeners();
        SkipButton.onClick.AddListener(() =>
        {
            soundHelper.PlayButtonTap();
            OnClick?.Invoke();
        });
    }

}
