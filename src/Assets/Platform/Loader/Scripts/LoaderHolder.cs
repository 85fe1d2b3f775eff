/*
 * Runs the login screen before the main scene loads. Awake optionally finds a login service by
 * GameObject name, keeps Android devices above API 19 awake, and wires the guest and Facebook
 * buttons. Start hides the buttons and waits for Facebook to initialize, logging an error if that
 * takes more than 3 seconds. After that it either continues with an existing login or shows the
 * buttons and waits for a login result. Each login path ends by handing off to the login service,
 * when one was found, or by loading mainSceneName directly, with the spinner replacing the
 * faded-out buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using Zenject;
using Object = UnityEngine.Object;
using UnityEngine;
using DelayCall = Assets.Platform.Common.DelayCall;

using UnityEngine.SceneManagement;
using Assets.Platform.Common;
using UnityEngine.UI;

namespace Assets.Platform.Loader.Scripts
{
    public class LoaderHolder : MonoBehaviour {

		/// <summary>
		/// Hooks invoked first when the guest or Facebook button is pressed. Either may be null.
		/// </summary>
		public Action GuestLogin;
		public Action FacebookLogin;

		[SerializeField]
		string assetBundlesUrl;

		[SerializeField]
		string manifestName;

		[SerializeField]
		string mainSceneName;
		
		[SerializeField]
		bool _loadMainSceneImmediatelyAfterBundlesloaded = true;

		[Space(20)]
		[SerializeField]
		Button guestButton;
		[SerializeField]
		Button facebookButton;

        [SerializeField]
        GameObject spinner;

        /// <summary>
        /// Name of the GameObject searched for the login service. When it is empty, no service is
        /// used.
        /// </summary>
        [SerializeField]
        string loginServiceName;
        /// <summary>
        /// Null when the name is empty, no object has that name, or the object lacks the component.
        /// Every login path then loads the main scene through StartLevel instead.
        /// </summary>
        private ILoginService _kingKoinOnlyLoginService;
      
        void KingKoinOnlyInitialization()
        {
            if (!String.IsNullOrEmpty(loginServiceName))
            {
                var holder = GameObject.Find(loginServiceName);
                if (holder)
                {
                    _kingKoinOnlyLoginService = holder.GetComponent<ILoginService>();
                }
            }

            if (_kingKoinOnlyLoginService != null)
            {
                // The service gets a callback that starts loading mainSceneName. On the service
                // path, scene loading depends on this callback, not on StartLevel.
                _kingKoinOnlyLoginService.Init(
                () =>
                {
                    StartCoroutine(LoadLevel(mainSceneName));
                });
            }
        }

        /// <summary>
        /// -1 means no timeout is pending.
        /// </summary>
        private int _delayCallFbInitCheckTimeoutId = -1;
		private AsyncOperation _async;

        [Inject]
        private WebApi.ReportingService _reportingService;

        [Inject]
        private FaceBook _faceBook;

        /// <summary>
        /// Reads the two characters after "API-" in the OS string, for example "API-29" gives 29.
        /// Returns -1 when the marker is absent or the text cannot be parsed.
        /// </summary>
        private static int GetSdkLevel()
        {
            int result = -1;
            string os = SystemInfo.operatingSystem;

            int index = os.IndexOf("API-", StringComparison.Ordinal);

            if (index < 0)
            {
                return result;
            }

            try
            {
                os = os.Substring(index + 4, 2);
                result = Int32.Parse(os);
            }
            catch (Exception)
            {
                // A string too short for Substring or non-numeric text lands here, and the result
                // stays -1.
                Debug.LogWarning(string.Format("Failed to parse API version '{0}' from '{1}'", os, SystemInfo.operatingSystem));
            }
            return result;
        }

        void Awake()
        {
			KingKoinOnlyInitialization();

            Debug.Log("SystemInfo.operatingSystem == " + SystemInfo.operatingSystem);
            if (Application.platform == RuntimePlatform.Android)
            {


                // http://developer.android.com/reference/android/os/Build.VERSION_CODES.html#KITKAT_WATCH
                // "KITKAT = 19, API-19"
                int sdkLevel = GetSdkLevel();
                Debug.Log("GetSDKLevel() = " + sdkLevel);
                // An unknown level (-1) fails this test, so the sleep setting is left unchanged.
                if (sdkLevel > 19)
                {
                    // https://docs.unity3d.com/ScriptReference/Screen-sleepTimeout.html
                    // "Never sleep timeout"
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;

                }
            }
            
			guestButton.onClick.AddListener(PlayAsGuest);
			facebookButton.onClick.AddListener(PlayWithFacebook);
        }

        void Start()
        {
            // Watchdog for Facebook initialization. Instance_OnInitSuccessEventHandler cancels it,
            // so the error is logged only if initialization has not happened within 3 s.
            _delayCallFbInitCheckTimeoutId = DelayCall.Invoke(() =>
            {
                Debug.LogError("Something wrong! Perhaps you have to use Facebook in platform, because it is necessary for loader!");
            }, 3f);

			// The buttons stay hidden until Facebook is initialized. SetSpinnerActive(false) in
			// the init handler reveals them.
			guestButton.gameObject.SetActive(false);
			facebookButton.gameObject.SetActive(false);

			// If initialization already happened, the handler runs now, because subscribing
			// afterwards would never fire.
			if (_faceBook.IsInited)
            {
                Instance_OnInitSuccessEventHandler();
            }
            else
            {
                _faceBook.OnInitSuccessEvent += Instance_OnInitSuccessEventHandler;
            }
			if (LaunchTrackingService.Instance != null) {
				LaunchTrackingService.Instance.Report ("login_screen_reached");
			}
        }

		/// <summary>
		/// Reports the lobby as reached when the loader is torn down. The login service is given a
		/// null callback and subscribes to Facebook events itself from then on.
		/// </summary>
		void OnDestroy()
		{
			guestButton.onClick.RemoveAllListeners();
			facebookButton.onClick.RemoveAllListeners();

			if (LaunchTrackingService.Instance != null) {
				LaunchTrackingService.Instance.Report ("lobby_reached");
				LaunchTrackingService.Instance.SetLoadedComplete();
			}

            if (_kingKoinOnlyLoginService != null)
            {
                _kingKoinOnlyLoginService.Init(null);
                _kingKoinOnlyLoginService.SubscribeFacebookEvents();
            }

        }

        void Instance_OnInitSuccessEventHandler()
        {
            DelayCall.Cancel(_delayCallFbInitCheckTimeoutId);
			// With an existing login, the buttons are skipped and the login path runs at once with
			// the current token. Otherwise the buttons show and login events are awaited.
			if (_faceBook.IsLoggedIn)
            {
				SetSpinnerActive (true);
				Instance_OnLoginSuccessEventHandler(_faceBook.CurrentAccessToken);
            }
            else
            {
				SetSpinnerActive (false);
                _faceBook.OnLoginSuccessEvent += Instance_OnLoginSuccessEventHandler;
                _faceBook.OnLoginFailedEvent += Instance_OnLoginFailedEventHandler;
            }
        }

		/// <summary>
		/// Both buttons are disabled against a second press. With a login service, the spinner
		/// shows at once and the scene load comes from the service's Init callback. Without one,
		/// the buttons fade over 0.3 s and StartLevel runs after the fade.
		/// </summary>
		void PlayAsGuest(){
			if (GuestLogin != null)
				GuestLogin ();

			if (LaunchTrackingService.Instance != null) {
				LaunchTrackingService.Instance.Report ("login_button_pressed", new RemainsLaunchReportData<string>("guest"));
			}
            _reportingService.Report("welcome/play_as_guest",
                new VersionReportData<string>(Application.version));

			guestButton.enabled = false;
			facebookButton.enabled = false;
			if (_kingKoinOnlyLoginService != null)
			{
				_kingKoinOnlyLoginService.Login();
				SetSpinnerActive (true);
			}
			else {
				SetSpinnerActive (true, true, 0.3f, StartLevel);
			}
		}

		/// <summary>
		/// The Facebook login request is sent after the buttons fade. Its result arrives through
		/// the success and failure handlers subscribed in Instance_OnInitSuccessEventHandler.
		/// </summary>
		void PlayWithFacebook(){
			if (FacebookLogin != null)
				FacebookLogin ();

			if (LaunchTrackingService.Instance != null) {
				LaunchTrackingService.Instance.Report ("login_button_pressed", new RemainsLaunchReportData<string>("facebook"));
			}
            _reportingService.Report("welcome/play_facebook",
                new VersionReportData<string>(Application.version));

			guestButton.enabled = false;
			facebookButton.enabled = false;
			if (!_faceBook.IsLoggedIn) {
				SetSpinnerActive(true, true, 0.3f, 
				() => { _faceBook.Login(new List<FaceBookPermission>
					{
                        FaceBookPermission.public_profile,
                        FaceBookPermission.email,
                        FaceBookPermission.user_friends,
					}); }
				);
			} else {
				Debug.LogError ("something wrong! this case is not reachable! player cant press PlayWithFacebook if he is logged in...");
			}
		}

		/// <summary>
		/// Starts the async scene load, then the spinner's tips and a 1-second run of its progress
		/// to 100. The Spinner component is optional.
		/// </summary>
		void StartLevel(){
			StartCoroutine (LoadLevel (mainSceneName));
			var spinnerCmp = spinner.GetComponent<Spinner> ();
			if (spinnerCmp != null) {
				spinnerCmp.StartShowTips ();
				spinnerCmp.UpdateProgress (100, 1f);
			}
		}

        void Instance_OnLoginSuccessEventHandler(global::Facebook.Unity.AccessToken accessToken)
        {
			if (_kingKoinOnlyLoginService != null)
			{
				_kingKoinOnlyLoginService.Login();
			}
			else
			{
				StartLevel ();
			}
        }

        /// <summary>
        /// A failed login restores the buttons. SetSpinnerActive(false) also resets their alpha,
        /// which the fade left at 0.
        /// </summary>
        void Instance_OnLoginFailedEventHandler()
        {     
			SetSpinnerActive (false);

			guestButton.enabled = true;
			facebookButton.enabled = true;
        }

		/// <summary>
		/// Both buttons need a CanvasGroup. A fade happens only when showing the spinner with
		/// isFadeOut set. The swap and the callback wait for the guest button's tween, which has
		/// the same duration as the Facebook one. Any other call swaps immediately at full alpha.
		/// </summary>
		void SetSpinnerActive(bool value, bool isFadeOut = false, float fadeOutTime = 0.3f, Action fadeOutCallBack = null)
		{
			var cg = facebookButton.GetComponent<CanvasGroup> ();
			var cg2 = guestButton.GetComponent<CanvasGroup> ();
			if (value && isFadeOut) 
			{
				LeanTween.alphaCanvas (cg, 0f, fadeOutTime);
				LeanTween.alphaCanvas (cg2, 0f, fadeOutTime).setOnComplete (() => {
					guestButton.gameObject.SetActive (!value);
					facebookButton.gameObject.SetActive (!value);
					spinner.SetActive (value);
					if (fadeOutCallBack != null)
						fadeOutCallBack ();
				});
			} else {
				cg.alpha = 1f;
				cg2.alpha = 1f;
				guestButton.gameObject.SetActive (!value);
				facebookButton.gameObject.SetActive (!value);
				spinner.SetActive (value);
			}
		}

        private IEnumerator LoadLevel(string name)
        {
			// A single-mode load replaces the currently open scenes.
			_async = SceneManager.LoadSceneAsync(name);

			yield return _async;

            Debug.Log(("Level " + name + " loading complete").ToColorWhite());
            Debug.Log("=====================================");
        }

		/// <summary>
		/// Unsubscribes the login handlers added in Instance_OnInitSuccessEventHandler. OnDestroy
		/// does not remove them, so this call is separate.
		/// </summary>
		public void PreDestroy()
		{
			_faceBook.OnLoginSuccessEvent -= Instance_OnLoginSuccessEventHandler;
			_faceBook.OnLoginFailedEvent -= Instance_OnLoginFailedEventHandler;
		}
    }
}
