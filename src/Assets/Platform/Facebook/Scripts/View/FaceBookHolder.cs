/*
 * Shows and hides a popup asking the player to connect to Facebook, driven by events from the
 * injected FaceBook service. The popup is the serialized ConnectToFBPopup if one is assigned,
 * otherwise the first child of this object. It closes with an animation on the close button, on
 * Escape, or on a successful login. OnNeedShowHideDimmLayer tells listeners when to raise or drop
 * a dimming layer behind it.
 */
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.SimpleSound.Scripts;
using Facebook.Unity;
using System;
using UnityEngine;
using Zenject;
namespace Assets.Platform.Facebook.Scripts.View
{
    public class FaceBookHolder : MonoBehaviour {
        [SerializeField]
        private ConnectToFBPopup connectToFbPopup;

        /// <summary>
        /// Listeners get true as the popup is shown, and false only after the close animation has
        /// finished.
        /// </summary>
        public event Action<bool> OnNeedShowHideDimmLayer;

        [Inject]
        private SimpleSoundHelper simpleSoundHelper;

        [Inject]
        private FaceBook faceBook;

        #region MonoBehaviour

        /// <summary>
        /// The subscriptions are made in Start, so events the service raises before Start are never
        /// received here.
        /// </summary>
        private void Start() {
            faceBook.OnLoginSuccessEvent += Instance_OnLoginSuccessEventHandler;
            faceBook.OnNeedShowConnectToFaceBookPopupEvent += Instance_OnNeedShowConnectToFaceBookPopupEventHandler;
            Debug.Log("PlatFaceBookCanvas Start");
        }

        private void Update() {
            // activeInHierarchy also needs every parent to be active, so Escape is ignored while
            // this holder is hidden.
            if (ConnectToFbPopupObject().activeInHierarchy && Input.GetKeyDown(KeyCode.Escape)) {
                OnCloseConnectToFaceBookPopupPressed();
            }
        }

        #endregion MonoBehaviour

        #region CanvasEvents

        public void OnCloseConnectToFaceBookPopupPressed() {
            this.simpleSoundHelper.PlayButtonTap(1f);
            CloseConnectToFaceBookPopup();
        }

        #endregion CanvasEvents

        private void Instance_OnLoginSuccessEventHandler(AccessToken accessToken) {
            CloseConnectToFaceBookPopup();
        }

        private GameObject ConnectToFbPopupObject() {
            // The fallback assumes the popup is the first child of this transform.
            return this.connectToFbPopup != null ? this.connectToFbPopup.gameObject : this.transform.GetChild(0).gameObject;
        }

        private void CloseConnectToFaceBookPopup() {
            var popupObject = ConnectToFbPopupObject();
            // Because of the activeSelf check, a login success while the popup is hidden starts no
            // animation and raises no dimming event.
            if (popupObject.activeSelf) {
                // The popup object must carry a PopupGenericAnimation component, and the dimming
                // layer is released only in its completion callback.
                popupObject.GetComponent<PopupGenericAnimation>().DisableWithAnimation(
                    () => {
                        if (OnNeedShowHideDimmLayer != null) {
                            OnNeedShowHideDimmLayer.Invoke(false);
                        }
                    });
            }
        }

        private void Instance_OnNeedShowConnectToFaceBookPopupEventHandler() {
            
            print("ON NEED SHOW CONNECT TO FB POPUP!!!! this.transform.childCount=" + this.transform.childCount);
            // Dimming is requested before the popup is activated, whichever branch activates it.
            if (this.OnNeedShowHideDimmLayer != null) {
                this.OnNeedShowHideDimmLayer.Invoke(true);
            }
            if (this.connectToFbPopup == null) {
                print("this.connectToFbPopup = NULL. manual set connectToFbPopup!");

                var child = this.transform.GetChild(0);
                print("child.name=" + child.name);
                child.gameObject.SetActive(true);
            }
            else {
                print("normal set connectToFbPopup!");
                this.connectToFbPopup.gameObject.SetActive(true);
            }

        }
    }
}
