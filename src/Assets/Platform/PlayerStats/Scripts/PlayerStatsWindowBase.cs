/*
 * Base view for a player stats window showing name, avatar, country flag, coin amount and level
 * bar, each through its own setter. Awake wires the close button to the CloseClicked event, which
 * the view only raises; hiding is left to listeners. Show and Hide toggle the GameObject, and
 * HideWithAnimation first plays a PopupGenericAnimation when the object has one.
 */
using Assets.Platform.Common;
using Assets.Platform.CountriesFlags;
using Assets.Platform.WebApi.DTO;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.PlayerStats.Scripts
{
    public class PlayerStatsWindowBase : MonoBehaviour
    {
        public event EventHandler CloseClicked;

        [SerializeField] protected Button _closeButton;
        [SerializeField] protected PlayerFbIcon _playerFbIcon;
        [SerializeField] protected FlagHolder _flagIcon;
        [SerializeField] protected Text _playerNameText;
        [SerializeField] protected Image _coinsIcon;
        [SerializeField] protected Text _coinsAmountText;

        [SerializeField] protected LevelBarView _levelBar;


        /// <summary>
        /// Subclasses that override Awake must call the base, or the close button stays unwired.
        /// </summary>
        protected virtual void Awake()
        {
            _closeButton.onClick.AddListener(OnCloseClick);
        }

        private void OnCloseClick()
        {
            if (CloseClicked != null)
            {
                CloseClicked(this, EventArgs.Empty);
            }
        }

        public void HideWithAnimation()
        {
            var animationBehaviour = GetComponent<PopupGenericAnimation>();
            if(animationBehaviour != null)
            {
                // Hide runs only once the animation reports it has finished.
                animationBehaviour.DisableWithAnimation(() => Hide());
                return;
            }
            else
            {
                Hide();
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void SetPlayerFbIcon(string iconUrl)
        {
            _playerFbIcon.SetUrl(iconUrl);
        }

        public void SetPlayerName(string text)
        {
            // Names of 19 or more characters keep their first 18 and gain "...", so a 25-character
            // name shows as 21 characters. The result is upper-cased, and a null name throws.
            _playerNameText.text = (text.Length < 19 ? text : text.Substring(0, 18) + "...").ToUpper();
        }

        public void SetFlagByCountryCode(string countryCode)
        {
            _flagIcon.SetFlagByCountryCode(countryCode);
        }

        public void SetCoinsAmount(decimal coinsAmount)
        {
            _coinsAmountText.text = TextTools.LongToStr(coinsAmount, false);
        }

        public void SetUserLevel(UserLevelModel userLevelModel)
        {
            // With no before-match model, the level bar sets level and fill at once, without
            // animation.
            _levelBar.UpdateUserLevelProgress(userLevelModel);
        }
    }
}
