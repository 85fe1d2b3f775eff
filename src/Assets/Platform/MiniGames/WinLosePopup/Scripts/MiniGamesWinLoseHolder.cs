/*
 * Shows and hides the mini game win/lose popup. ShowPopup fills and activates the popup and raises
 * OnNeedShowHideDimmLayer with true. ClosePopup, which the popup calls from its button, plays a
 * tap sound and animates the popup out, then lowers the dim layer and runs the caller's callback.
 */
using System;
using Assets.Platform.Common;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi.DTO.MiniGames;
using UnityEngine;
using Zenject;
using PlatformTools = Assets.Platform.Common.PlatformTools;

namespace Assets.Platform.MiniGames.WinLosePopup.Scripts
{
  public class MiniGamesWinLoseHolder : MonoBehaviour
  {
    public event Action<bool> OnNeedShowHideDimmLayer;

    [SerializeField]
    private MiniGamesWinLosePopup miniGamesWinLosePopup;
    [Inject] private SimpleSoundHelper simpleSoundHelper;
    
    private Action onCloseCallBack;
    private string currencyId;

    public void ShowPopup(long prize, bool isWon, MultiBonusData data, string linkName, string linkdescription, string linkCaption, Action onCloseCallback,
        string titleWin = "GROOVY", string customColor = "") {

      // Only one callback is held, so a second ShowPopup before closing replaces the first.
      onCloseCallBack = onCloseCallback;
      miniGamesWinLosePopup.Init(prize, currencyId, isWon, data, linkName, linkdescription, linkCaption, ClosePopup, titleWin);
      miniGamesWinLosePopup.gameObject.SetActive(true);

      if (!string.IsNullOrEmpty(customColor)) {
        miniGamesWinLosePopup.PaintInCustomColor(customColor);
      }

      OnNeedShowHideDimmLayer?.Invoke(true);
    }

    public void ClosePopup() {
      simpleSoundHelper.PlayButtonTap(1f);
      // The dim layer and the callback wait for the hide animation to finish.
      miniGamesWinLosePopup.GetComponent<PopupGenericAnimation>().DisableWithAnimation(() => {
        OnNeedShowHideDimmLayer?.Invoke(false);
        onCloseCallBack?.Invoke();
      });
    }
  }
}
