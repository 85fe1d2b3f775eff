/*
 * Wraps the static FB API of the Facebook Unity SDK: initialization, login and logout, reading the
 * user's name, permission checks, app invites, friend requests and sharing. Init leads to
 * InitCallback, which activates the app and requests the app link, publishing it through
 * AppUrlReactive. It then sets IsInitedReactive and, if a session already exists, runs the same
 * success path as Login. Results reach the rest of the app through the C# events and reactive
 * properties. A login success triggers a delayed user info request, and that data comes back
 * through OnFBUserDataSuccessEvent. The invite and share methods wait for
 * PlatformMain.PlatformReady and read their settings from FbInviteFeature.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using Facebook.Unity;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Zenject;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.Common;
using Object = System.Object;
using Assets.Platform.InviteFriends.Scripts.Models;
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using Assets.Platform.WebApi;

namespace Assets.Platform.Facebook.Scripts
{
    public class FaceBook : IFaceBook
    {
        public event Action OnNeedShowConnectToFaceBookPopupEvent;
        public event Action OnInitSuccessEvent;
    
        private BoolReactiveProperty isInitedReactive = new BoolReactiveProperty(false);
        public IReadOnlyReactiveProperty<bool> IsInitedReactive => isInitedReactive;

        private StringReactiveProperty appUrlReactive = new StringReactiveProperty(string.Empty);
        public IReadOnlyReactiveProperty<string> AppUrlReactive => appUrlReactive;
        
        public delegate void FBLoginSuccessHandler(AccessToken accessToken);
        public delegate void FBUserDataSuccessHandler(FaceBookUserData faceBookUserData);
 
        public event FBLoginSuccessHandler OnLoginSuccessEvent;
        public event Action OnLoginFailedEvent;
        public event Action OnLogoutSuccessEvent;
        public event FBUserDataSuccessHandler OnFBUserDataSuccessEvent;
 
        [Inject]
        private PlatformMain _platformMain;

        [Inject]
        private FeaturesService _featuresService;

        [Inject]
        private ImagesService _imagesService;

        /// <summary>
        /// Static, so the last permission list passed to Login is shared by every FaceBook instance
        /// and reused by LoginWithCurrentPermission.
        /// </summary>
        private static List<FaceBookPermission> _fbPermissions;

        public static List<FaceBookPermission> FbPermissions
        {
            get
            {
                // Builds the three default permissions on first read. If Login stored null, the
                // next read restores these defaults.
                _fbPermissions = _fbPermissions ?? new List<FaceBookPermission>()
                {
                    FaceBookPermission.public_profile,
                    FaceBookPermission.email,
                    FaceBookPermission.user_friends
                };

                return _fbPermissions;
            }
            private set { _fbPermissions = value; }
        }

        /// <summary>
        /// The event is raised even when the SDK is not initialized; in that case the error is only
        /// logged afterwards.
        /// </summary>
        public void ShowConnectToFaceBookPopup()
        {
            if (OnNeedShowConnectToFaceBookPopupEvent != null) { OnNeedShowConnectToFaceBookPopupEvent(); }

            if (!IsInited)
            {
                Debug.LogError("ShowConnectToFaceBookPopup. FaceBook is not inited!!!");
            }
        }

        /// <summary>
        /// When the SDK is already initialized, this path activates the app, refreshes the app link
        /// and sets IsInitedReactive. Unlike InitCallback, it raises no OnInitSuccessEvent and does
        /// not replay an existing login.
        /// </summary>
        public void Init()
        {
            if (!FB.IsInitialized)
            {
                Debug.Log("FaceBook INIT...");
                FB.Init(InitCallback, OnHideUnity);
            }
            else
            {
                Debug.Log("FaceBook already Initialized...");
                FB.ActivateApp();
                GetAppLink();
                isInitedReactive.Value = true;
            }
        }

        private void InitCallback()
        {
            // IsInited reads FB.IsInitialized, so after a failed SDK init this callback only logs
            // the error and leaves IsInitedReactive false.
            if (IsInited)
            {
                Debug.Log("FB is inited!");

                FB.ActivateApp();
                
                GetAppLink();
                isInitedReactive.Value = true;

                if (OnInitSuccessEvent != null) { OnInitSuccessEvent(); }

                Debug.Log("FB.IsLoggedIn = " + FB.IsLoggedIn);
                
                // A session the SDK restored takes the same path as a fresh login, so listeners
                // get OnLoginSuccessEvent and the user data without anyone calling Login.
                if (FB.IsLoggedIn)
                {
                    OnLoginSuccess();
                }
            }
            else
            {
                Debug.LogError("FB Failed to Initialize the Facebook SDK");
            }
        }

        private void GetAppLink()
        {
            Debug.Log("FB.GetAppLink request");
            FB.GetAppLink((res) =>
            {
                // An empty link becomes "NONE", and the value is pushed with a forced notify.
                // Subscribers therefore hear about every lookup, even one that repeats an earlier
                // link or finds none.
                var url = string.IsNullOrEmpty(res.Url) ? "NONE" : res.Url;
                Debug.Log("GetAppLink result: Ref=" + res.Ref + " TargetUrl=" + res.TargetUrl + " Url=" + url + " \nres=" + res.ToString());

               appUrlReactive.SetValueAndForceNotify(url);
            });
        }

        private void OnHideUnity(bool isGameShown)
        {
            // Pauses game time with a time scale of 0 while the SDK covers the game, and sets it
            // to 1 when the game is shown again.
            if (!isGameShown)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }

            Debug.Log("OnHideUnity. isGameShown=" + isGameShown);
        }

        public void Login(List<FaceBookPermission> fbPermissions)
        {
            // Replaces the shared permission list before logging in, so the re-login offered by
            // GetInvitableFriends also uses this list.
            FbPermissions = fbPermissions;
            LoginWithCurrentPermission(OnLoginSuccess, () =>
            {
                if (OnLoginFailedEvent != null) { OnLoginFailedEvent(); }
            });
        }


        void LoginWithCurrentPermission(Action onSuccessCallBack, Action onFailCallBack)
        {
            if (IsInited)
            {
                var readPermissions = FbPermissions.Select(i => i.ToString()).ToList();

                FB.LogInWithReadPermissions(readPermissions, (result) =>
                {
                    // Success is judged by FB.IsLoggedIn after the dialog, not by the result
                    // object, so any outcome that leaves no session takes the failure callback.
                    if (FB.IsLoggedIn)
                    {
                        if (onSuccessCallBack != null) { onSuccessCallBack(); }
                    }
                    else
                    {
                        Debug.Log("FB User cancelled login");

                        if (onFailCallBack != null) { onFailCallBack(); }
                    }
                });
            }
            else
            {
                Debug.LogError("FaceBook not inited!!! Login can't be processed!!!!");

                if (onFailCallBack != null) { onFailCallBack(); }
            }
        }

        private void OnLoginSuccess()
        {
            if (FB.IsLoggedIn)
            {
                Debug.Log("FB Login successed!!!");

                // Print current access token's User ID
                AccessToken aToken = AccessToken.CurrentAccessToken;
                Debug.Log("FB current access token's UserID: " + aToken.UserId + " aToken.ExpirationTime=" + aToken.ExpirationTime);
                Debug.Log("Permissions: ");

                // Print current access token's granted permissions
                foreach (string perm in aToken.Permissions)
                {
                    Debug.Log(perm);
                }

                // Listeners and the user info request run half a second after the SDK reports the
                // login, through a LeanTween delayed call.
                LeanTween.delayedCall(0.5f, () =>
                {
                    if (OnLoginSuccessEvent != null) { OnLoginSuccessEvent(aToken); }
                    GetCurrentUserInfo();
                });
            }
            else
            {
                Debug.LogError("Something wrong with FB Login !!!");

                if (OnLoginFailedEvent != null) { OnLoginFailedEvent(); }
            }
        }

        public void LogOut()
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
                Debug.Log("FB LogOut current user! FB.IsLoggedIn=" + FB.IsLoggedIn);

                // Polls every frame until FB.IsLoggedIn turns false, and First ends the
                // subscription after one match, so OnLogoutSuccessEvent fires once per logout.
                // When no user is logged in, nothing happens.
                Observable.EveryUpdate().Where((x) => { return FB.IsLoggedIn == false; })
                    .First()
                    .Subscribe((_) =>
                    {
                        Debug.Log("FB LogOut current user! FB.IsLoggedIn=" + FB.IsLoggedIn);
                        if (OnLogoutSuccessEvent != null) { OnLogoutSuccessEvent(); }
                    });
            }
        }

        /// <summary>
        /// Share Feed or Link
        /// </summary>
        /// <param name="link">Link.</param>
        public void ShareLink(string link)
        {
            // new Uri throws for a string that is not an absolute URI, before any request is made.
            FB.ShareLink(
                new Uri(link),
                callback: (res) =>
                {
                    // Cancellations and errors are only logged; the caller receives no result
                    // either way.
                    if (res.Cancelled || !string.IsNullOrEmpty(res.Error))
                    {
                        Debug.Log("FB ShareLink Error: " + res.Error);
                    }
                    else if (!string.IsNullOrEmpty(res.PostId))
                    {
                        Debug.Log("FB ShareLink success! PostId=" + res.PostId);
                    }
                    else
                    {
                        Debug.Log("FB ShareLink success!");
                    }
                }
            );
        }

        public void GetCurrentUserInfo()
        {
            FB.API("/me?fields=first_name,name,email", HttpMethod.GET, (result) =>
            {
                if (result.Error != null)
                {
                    Debug.Log("FB Error Response:\n" + result.Error);
                }
                else if (!FB.IsLoggedIn)
                {
                    Debug.Log("FB Login cancelled by Player");
                }
                else
                {
                    // first_name and name are read directly, while email is optional and falls
                    // back to "not_set". The email is only logged. The event carries the first
                    // name as UserName and the token's user id as Id.
                    var responseData = Json.Deserialize(result.RawResult) as IDictionary;

                    var fbfirstname = responseData["first_name"].ToString();
                    var fbname = responseData["name"].ToString();
                    var fbemail = responseData.Contains("email") ? responseData["email"].ToString() : "not_set";
                    Debug.Log("<color=orange>fbname: " + fbname + " fbfirstname: " + fbfirstname + " email=" + fbemail + "</color>");

                    if (OnFBUserDataSuccessEvent != null)
                    {
                        AccessToken aToken = AccessToken.CurrentAccessToken;
                        OnFBUserDataSuccessEvent(new FaceBookUserData() {UserName = fbfirstname, Id = aToken.UserId});
                    }
                }
            });
        }

        /// <summary>
        /// IsInited, IsLoggedIn and CurrentAccessToken read the SDK's static state on each access.
        /// </summary>
        public bool IsInited => FB.IsInitialized;

        public bool IsLoggedIn => FB.IsLoggedIn;

        public AccessToken CurrentAccessToken => AccessToken.CurrentAccessToken;

#region фишки с фейсбука связанные с приглашением и шарингом

        public void InviteFriends()
        {
            // Waits until PlatformReady is first true, then runs once. If no FbInviteFeature
            // exists, nothing is sent.
            _platformMain.PlatformReady.Where(r => r).First().Subscribe(_ =>
            {
                var inviteFeature = _featuresService.GetFeature<FbInviteFeature>();
                if (inviteFeature != null)
                {
                    var adImageUrl = _imagesService.GetImageUrl(inviteFeature.FbInviteImageId);
                    FB.Mobile.AppInvite(new Uri(inviteFeature.FbInviteAppLink), new Uri(adImageUrl),
                        facebookDelegate =>
                        {
                            Debug.Log(ExtHelpers.ToColorWhite("InviteFriends facebookDelegate=" + facebookDelegate.RawResult));
                        });
                }
            });
        }

        public void GetInvitableFriends(System.Action<IInviteFriendsDTO> callback)
        {
            // If user_friends is missing, the user is offered a re-login with the current
            // permission list. The method then returns without ever calling callback.
            GetPermissions((IUserPermissionsDTO permissions) =>
            {
                //если нету разрешения, делаем запрос на это
                if (!permissions.HasPermission(FaceBookPermission.user_friends))
                {
                    SystemPopup.Dialog("Facebook", "Fasebook requires 'user_friends' permission.", "Accept", "Cancel", () =>
                    {
                        LoginWithCurrentPermission(null, null);
                    },null);

                    Debug.LogError("user have no 'user_friends' permissions!");
                    return;
                }

                // A response that fails to deserialize is logged, and callback receives null
                // instead of a result.
                FB.API("/me/invitable_friends/?limit=" + int.MaxValue + "&fields=name,id,picture.type(normal)", HttpMethod.GET, (result) =>
                {
                    IInviteFriendsDTO response = null;
                    try
                    {
                        response = JsonConvert.DeserializeObject<InviteFriendsDTO>(result.RawResult);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e);
                    }

                    if (callback != null) { callback(response); }
                });
            });
        }

        /// <summary>
        /// Sends requests in blocks of at most 50 ids and starts the next block from each request's
        /// callback. This uses up the caller's list: 120 ids go out as 50, 50 and 20, the call that
        /// finds the list empty ends the chain, and the list is left empty.
        /// </summary>
        public void InviteFriends(List<string> friendsIds, string message, string requestData)
        {
            if (friendsIds == null || friendsIds.Count == 0) { return; }
            var count = Math.Min(friendsIds.Count, 50);
            var idsBlock = friendsIds.GetRange(0, count);
            friendsIds.RemoveRange(0, count);
            FB.AppRequest(message,
                idsBlock,
                default(List<object>),
                default(List<string>),
                default(int?),
                requestData,
                string.Empty,
                (IAppRequestResult result) =>
                {
                    Debug.Log(result);
                    InviteFriends(friendsIds, message, requestData);
                });
        }

        public void GetPermissions(System.Action<IUserPermissionsDTO> callback)
        {
            // As in GetInvitableFriends, a response that fails to parse is logged and passed on as
            // null.
            FB.API("me/permissions/", HttpMethod.GET, (result) =>
            {
                UserPermissionsDTO response = null;
                try
                {
                    response = JsonConvert.DeserializeObject<UserPermissionsDTO>(result.RawResult);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }

                Debug.Log(response);

                if (callback != null) { callback((IUserPermissionsDTO)response); }
            });
        }

        public void FeedShare(Action<IShareResult> onResultCallback = null)
        {
            _platformMain.PlatformReady.Where(r => r).First().Subscribe(_ =>
            {
                var inviteFeature = _featuresService.GetFeature<FbInviteFeature>();
                if (inviteFeature != null)
                {
                    // The shared link is built from the API base URL, so it follows whichever
                    // environment WebApiConfig points at. If no FbInviteFeature exists, the
                    // callback receives null instead.
                    var link = WebApiConfig.Instance.ApiUrl + "fb_redirect/web_app_share";

                    Debug.Log(ExtHelpers.ToColorWhite("[FeedShare] link = " + link));
                    FB.FeedShare(string.Empty,
                        new Uri(link),
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        null,
                        string.Empty,
                        (IShareResult result) =>
                        {
                            Debug.Log(ExtHelpers.ToColorWhite("[FeedShare] result=" + result.RawResult));
                            onResultCallback.SafeInvoke(result);
                        });
                }
                else
                {
                    onResultCallback.SafeInvoke(null);
                }
            });
        }

#endregion фишки с фейсбука связанные с приглашением и шарингом
    }
}
