using System;
using Assets.Platform.Common;
using UnityEngine;

namespace Assets.Platform.WebApi
{
    public class NoInternetPopUpHelper : INoInternetPopUpHelperDebugger
    {
        public NoInternetPopUpHelper(int responseCode, Action callBack)
        {
            // Negative codes are stored as 99, which takes the generic error text and quits on
            // close.
            if (responseCode < 0)
                responseCode = 99;

            ResponseCode = responseCode;
            SetUpTexts(ResponseCode);
            CallBack = callBack;
        }

        private string AlertTitle { get; set; }

        private string AlertMessage { get; set; }

        private string ButtonText { get; set; }

        private int ResponseCode { get; set; }

        private Action CallBack { get; set; }

        #region NoInternetPopUpHelperDebugger

        string INoInternetPopUpHelperDebugger.TitleText
        {
            get
            {
                return AlertTitle;
            }
        }

        string INoInternetPopUpHelperDebugger.MessageText
        {
            get
            {
                return AlertMessage;
            }
        }

        string INoInternetPopUpHelperDebugger.OkButtonText
        {
            get
            {
                return ButtonText;
            }
        }
        #endregion

        /// <summary>
        /// The code after negative values have been mapped to 99.
        /// </summary>
        public int Code { get { return ResponseCode; } }


        private void SetUpTexts(int code)
        {
            // 0 and 408 get the no-connection text. Every other code gets the generic error.
            if (code == 0 || code == 408)
            {
                AlertTitle = "No Internet Connection";
                AlertMessage = "We couldn’t find an internet connection, please check your connection and try again";
                ButtonText = "Try Again";
            }
            else
            {
                AlertTitle = "Something went wrong";
                AlertMessage = "Please reload game";
                ButtonText = "Ok";
            }
        }

        /// <summary>
        /// Показывает поп-ап об ошибке с кодом responsCode, который функция конструктора получает на вход,
        /// При нажатии кнопки будет вызван экшн CallBack, который функция конструктора получает на вход также
        /// </summary>
        public void Show()
        {
            // Показываем поп-ап в любом случае
            Debug.LogError("ERROR ALERT RESPONSE CODE : " + ResponseCode);

            // Codes 0 and 408 run the callback on close. Every other code quits the
            // application.
            SystemPopup.Alert(AlertTitle, AlertMessage, ButtonText, () =>
            {
                // после того как он закрыт, вызываем коллбэк в случае если код 0 или 408, иначе закрываем игру
                if (ResponseCode == 0 || ResponseCode == 408)
                    CallBack.SafeInvoke();
                else
                    Application.Quit();
            });
        }
    }
}
