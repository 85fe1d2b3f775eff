/*
 * Fills the win/lose popup's texts from the prize and an optional multi bonus. On a button click
 * it shares to Facebook if the toggle is on, then runs the close callback. Init must run before
 * the button is pressed, because Init is where that callback is set. The share toggle state lives
 * in a static field shared by every popup.
 */
using System;
using Assets.Platform.Colorizing;
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.WebApi.DTO.MiniGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PlatformTools = Assets.Platform.Common.PlatformTools;

namespace Assets.Platform.MiniGames.WinLosePopup.Scripts
{
  public class MiniGamesWinLosePopup : MonoBehaviour
  {
    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private Text headerText2;
    [SerializeField] private GameObject prizeText;
    [SerializeField] private Text bodyText;
    [SerializeField] private MiniGamesWinLoseCustomButton button;
    [SerializeField] private GameObject winHolder;
    [SerializeField] private GameObject loseHolder;

    [SerializeField] private Text coinsWon;
    [SerializeField] private Text multiBonus;
    [SerializeField] private Text totalPrize;
    
    [SerializeField] private string CollectButtonText = "BACK TO GAME";

    private Toggle _fbShareToggle;
    [Zenject.Inject] private FaceBook _faceBook;
    /// <summary>
    /// Set from the toggle on each click and reset to true whenever a popup is disabled; Start
    /// copies it into the toggle.
    /// </summary>
    private static bool _prevFbShareToggleState = true;
    private Action onCloseCallback;

    private string _fbLinkName = "linkName";
    private string _fbLinkdescription = "linkdescription";
    private string _fbLinkCaption = "linkCaption";

    private void Start() {
      button.Click +=  Button_ClickEventHandler;
      button.GetComponentInChildren<Text>().text = CollectButtonText;

      _fbShareToggle = GetComponentInChildren<Toggle>();
      _fbShareToggle.isOn = _prevFbShareToggleState;
    }

    public void Init(long prize, string currencyId, bool isWon, MultiBonusData data, string linkName, string linkdescription, string linkCaption, Action onCloseCallBack,
        string titleWin = "GROOVY") {

      _fbLinkName = linkName;
      _fbLinkdescription = linkdescription;
      _fbLinkCaption = linkCaption;

      winHolder.SetActive(isWon);
      loseHolder.SetActive(!isWon);

      string outsumStr;
      if (isWon) {
        headerText.text = headerText2.text = titleWin;
        bodyText.text = "YOU WON";
        coinsWon.text = prize.ToString();
        // A missing bonus counts as 1. For a prize of 1000 and MultiBonus 1.5, the texts show
        // 1000, 1.50 and a total of 1500.
        double multiBonusValue = 1;
        if (data != null) {
          multiBonusValue = data.MultiBonus;
        }

        multiBonus.text = multiBonusValue.ToString("0.00");
        outsumStr = ((decimal)(prize * multiBonusValue)).LongToStr(false);
        totalPrize.text = outsumStr;
      }
      else {
        headerText.text = headerText2.text = "SO CLOSE";
        bodyText.text = "YOU RECEIVED";
        // A loss shows only the base prize; the bonus texts keep whatever they held before.
        outsumStr = ((decimal)prize).LongToStr(false);
      }

      // Both branches write the same amount here as the main prize line.
      prizeText.GetComponent<Text>().text = outsumStr;
      onCloseCallback = onCloseCallBack;
    }

    public void PaintInCustomColor(string color) {
        UIMultiColorizer uiColorizer = GetComponent<UIMultiColorizer>();
        uiColorizer.ChangeColorManual(PlatformTools.ParseHtmlColor(color));
    }
    
    private void Button_ClickEventHandler(object sender, EventArgs e) {
      _prevFbShareToggleState = _fbShareToggle.isOn;
      if (_fbShareToggle.isOn) {
        // Sharing happens before the close callback.
        _faceBook.FeedShare(null);
      }
      onCloseCallback?.Invoke();
    }

    private void OnDisable() {
      _prevFbShareToggleState = true;
    }
  }
}
