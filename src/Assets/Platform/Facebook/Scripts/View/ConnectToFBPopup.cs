/*
 * Login button handler for the connect-to-Facebook popup. It asks the injected FaceBook service to
 * log in with public_profile, email and user_friends, and that list also becomes the shared
 * permission list for later logins.
 */
using Assets.Platform.Common;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.Facebook.Scripts.View
{
    [RequireComponent(typeof(PopupGenericAnimation))]
    public class ConnectToFBPopup : MonoBehaviour
    {
        [Inject] private FaceBook faceBook;

        public void OnLoginPressed()
        {
            faceBook.Login(
                new System.Collections.Generic.List<FaceBookPermission>
                {
                    FaceBookPermission.public_profile, FaceBookPermission.email, FaceBookPermission.user_friends
                });
        }
    }
}
