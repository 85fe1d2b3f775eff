/*
 * Generic popup with a title, a message, and buttons cloned from a hidden template. Each Show
 * overload sets the texts, rebuilds the buttons and shows the window, with either accept alone,
 * accept and decline, or no buttons. A press plays a tap sound, runs its callback and hides the
 * popup. Only the accept button also answers the Escape key. Overriding AcceptText and DeclineText
 * changes the captions.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;

namespace View
{
    public class PopUpBase : WindowBase
    {
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private Text messageText;

        [SerializeField] private RectTransform buttonsRoot;

        SimpleSoundHelperKS soundHelper;

        protected virtual string AcceptText
        {
            get
            {
                return "YES";
            }
        }

        protected virtual string DeclineText
        {
            get
            {
                return "NO";
            }
        }

        public WindowBase Show(string title, string message, Action onOk)
        {
            SetHeader(title, message);

            ClearButtons();
            AddButton(AcceptText, onOk, true);

            Show();
            // Resolved on every Show. It is only used when a button action runs, which happens
            // after the popup is shown.
            soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            return this;
        }

        public PopUpBase Show(string title, string message, Action onOk, Action onCancel)
        {
            SetHeader(title, message);

            ClearButtons();

            AddButton(AcceptText, onOk, true);
            AddButton(DeclineText, onCancel, false);

            Show();
            soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            return this;
        }

        public PopUpBase Show(string title, string message)
        {
            ClearButtons();
            SetHeader(title, message);

            Show();
            soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            return this;
        }

        public void SetHeader(string title, string message)
        {
            titleText.text = title;
            messageText.text = message;
        }

        private void AddButton(string caption, Action callback, bool listenBackKey = false)
        {
            // Child 0 is the template. It is cloned for each button and deactivated by
            // ClearButtons, so it must stay first under buttonsRoot.
            var template = buttonsRoot.GetChild(0);
            var instance = Instantiate(template);
            instance.SetParent(buttonsRoot, false);
            instance.name = caption;
            instance.GetComponentInChildren<TextMeshProUGUI>(true).text = caption;
            instance.gameObject.SetActive(true);

            var onKeyAction = new Action(() =>
            {
                soundHelper.PlayButtonTap();
                callback?.Invoke();
                Hide();
            });

            // Escape is checked every frame through UniRx and runs the same action as a click on
            // this button. The subscription is handed to DisposeAtDisable.
            if (listenBackKey)
            {
                var backKeyStream = Observable.EveryUpdate()
                    .Where(_ => Input.GetKeyDown(KeyCode.Escape))
                    .Subscribe(x =>
                    {
                        onKeyAction();
                    });

                DisposeAtDisable(backKeyStream);
            }

            Button b = instance.GetComponentInChildren<Button>(true);

            b.onClick.AddListener(() =>
            {
                onKeyAction();
            });
        }

        private void ClearButtons()
        {
            // Counting down to index 1 spares the template at index 0. Destroy is deferred until
            // the end of the frame, so childCount does not shrink during the loop.
            for (var i = buttonsRoot.childCount - 1; i > 0; i--)
            {
                Destroy(buttonsRoot.GetChild(i).gameObject);
            }

            buttonsRoot.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();

            buttonsRoot.GetChild(0).gameObject.SetActive(false);
        }
    }
}
