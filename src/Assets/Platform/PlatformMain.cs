/*
 * Boots a platform layer that survives scene loads and assembles the shared platform UI and
 * services before a game uses them. Awake mutes logging and marks the object persistent. Start
 * waits for the Facebook wrapper, and for the DebugManager when one exists, before StartNormal
 * loads images and calls Init, unless a forced launch type hands that job to ForceLaunchType. Init
 * runs once: it reuses holder components already present, instantiates the missing ones from the
 * assigned prefabs, raises PlatformInited, and then raises PlatformReady after each successful
 * login and feature setup. The public Show methods and DestroyLoader act on the children that Init
 * found or built.
 */
using System;
using System.Linq;
using Assets.Platform.Common;
using Assets.Platform.ConnectionIssues.Sources;
using Assets.Platform.Currency;
using Assets.Platform.DebugMode;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.Facebook.Scripts.View;
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.InGameSettings.Scripts.View;
using Assets.Platform.InviteFriends.Scripts.Controllers;
using Assets.Platform.InviteFriends.Scripts.View;
using Assets.Platform.LeaderBoard.Scripts;
using Assets.Platform.LeaderBoard.Scripts.View;
using Assets.Platform.Loader.Scripts;
using Assets.Platform.MiniGames;
using Assets.Platform.MiniGames.WinLosePopup.Scripts;
using Assets.Platform.PushwooshNotifications;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.StoreComponent.Scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.WebApi.DTO.MiniGames;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Debug = UnityEngine.Debug;
using DeviceType = Assets.Platform.WebApi.DeviceType;

namespace Assets.Platform
{
    /// <summary>
    /// Unity adds a DebugDisplay whenever this component is added, and Awake hands this instance to
    /// it.
    /// </summary>
    [RequireComponent (typeof (DebugDisplay))]
    public class PlatformMain : MonoBehaviour, IPlatformMain
    {
        /// <summary>
        /// Init uses this Zenject container instead of plain Instantiate for most prefabs, so the
        /// created holders get their own fields injected.
        /// </summary>
        [Inject] private DiContainer _diContainter;
        [Inject] private ImagesService _imagesService;
        [Inject] private InGameSettingsModel _inGameSettings;
        [Inject] private LeaderBoard.Scripts.LeaderBoard _leaderBoard;
        [Inject] private FaceBook _faceBook;
        [Inject] private AuthService _authService;
        [Inject] private FeaturesService _featuresService;
        [Inject] private FeaturesService _locationService;
        [Inject] private InviteFriendsController _inviteFriendsController;

        /// <summary>
        /// Every holder that Init wires up toggles this one layer through
        /// OnNeedShowHideDimmLayerHandler. The handler uses it directly, so it must be assigned in
        /// the Inspector.
        /// </summary>
        [SerializeField] private GameObject dimmLayer;
        /// <summary>
        /// A null prefab turns off creation of its part. Init instantiates a prefab only when it is
        /// assigned, and, except for the store, only when no matching component was found first.
        /// </summary>
        [SerializeField] private GameObject prefabPlatformUICamera;
        [SerializeField] private GameObject prefabFaceBook;
        [SerializeField] private GameObject prefabLeaderBoard;
        [SerializeField] private GameObject prefabInGameSetting;
        [SerializeField] private GameObject prefabStore;
        [SerializeField] private GameObject prefabLoader;
        /// <summary>
        /// Set during Init from an existing child or from the loader prefab; DestroyLoader later
        /// fades and destroys it.
        /// </summary>
        private LoaderHolder loader;
        [SerializeField] private GameObject prefabNoConnectionHolder;
        /// <summary>
        /// Set during Init and then moved to the last sibling under this object, so it draws above
        /// the other platform UI.
        /// </summary>
        private NoConnectionHolder noConnectionHolder;
        [SerializeField] private GameObject prefabMiniGamesWinLose;
        [SerializeField] private GameObject prefabInviteFriends;
        [SerializeField] private GameObject prefabSimpleSoundHelper;
        /// <summary>
        /// When true, the bonus games model is resolved and published each time the platform
        /// becomes ready after a login.
        /// </summary>
        [SerializeField] private bool _isBonusGamesEnabled;

        /// <summary>
        /// Becomes true only after login and feature setup. Forced notification lets subscribers
        /// hear it again on every later login, even though the value stays true.
        /// </summary>
        private readonly BoolReactiveProperty _platformReady = new BoolReactiveProperty (false);
        public IReadOnlyReactiveProperty<bool> PlatformReady
        {
            get { return _platformReady; }
        }

        /// <summary>
        /// Set to true once, at the end of Init and before any login, together with the older
        /// PlanformInitialized event.
        /// </summary>
        private BoolReactiveProperty _platformInited = new BoolReactiveProperty ();
        public IReadOnlyReactiveProperty<bool> PlatformInited
        {
            get { return _platformInited; }
        }

        /// <summary>
        /// Both events start with an empty handler, so Init and ForceLaunchType can raise them
        /// without a null check even when nobody has subscribed.
        /// </summary>
        [Obsolete ("Use PlatformInited reactive propery instead. Solitaire already use, whech WOC is use it - remove PlanformInitialized")]
        public event EventHandler PlanformInitialized = (a, b) =>
        {
        };

        public event EventHandler DebugModeForced = (a, b) =>
        {
        };

        public readonly IntReactiveProperty LoadingProgress = new IntReactiveProperty ();
        /// <summary>
        /// Makes Init do its work at most once. After Init has run, it also stops ForceLaunchType
        /// from switching servers or starting another image load.
        /// </summary>
        private bool isPlatformInitWasRun;
        private DebugManager debugManager;
        /// <summary>
        /// Stays null until the platform is ready with bonus games enabled.
        /// </summary>
        private ReactiveProperty<BonusGamesModel> _bonusGamesModel = new ReactiveProperty<BonusGamesModel> ();

        public IReadOnlyReactiveProperty<BonusGamesModel> BonusGamesModel
        {
            get { return _bonusGamesModel; }
        }

        /// <summary>
        /// Each Is...Enable property reports only whether its prefab is assigned; it says nothing
        /// about whether the part exists in the scene.
        /// </summary>
        private bool IsFaceBookEnable
        {
            get { return prefabFaceBook != null; }
        }

        private bool IsLeaderBoardEnable
        {
            get { return prefabLeaderBoard != null; }
        }

        private bool IsInGameSettingEnable
        {
            get { return prefabInGameSetting != null; }
        }

        private bool IsLoaderEnable
        {
            get { return prefabLoader != null; }
        }

        private bool IsNoConnectionHolderEnable
        {
            get { return prefabNoConnectionHolder != null; }
        }

        private bool IsMiniGamesWinLoseEnable
        {
            get { return prefabMiniGamesWinLose != null; }
        }

        private bool IsInviteFriendsEnable
        {
            get { return prefabInviteFriends != null; }
        }

        public bool IsDebugMode
        {
            get
            {
                // False when Awake found no DebugManager; otherwise true for either debug launch
                // type, dev or prod.
                return !Equals (debugManager, null) && (debugManager.CurrentLaunchType == ELaunchType.DevDebug ||
                       debugManager.CurrentLaunchType == ELaunchType.ProdDebug);
            }
        }

        public DebugManager DebugManager
        {
            get { return debugManager; }
        }

        private void Awake ()
        {
            // Looked up once. When it is null, Start and StartNormal go straight to normal startup
            // with no debug gating.
            debugManager = FindObjectOfType<DebugManager> ();
            if (Equals (debugManager, null))
            {
                Debug.LogWarning ("Can't find DebugManager");
            }

            var debugDisplay = GetComponent<DebugDisplay> ();

            if (debugDisplay == null)
            {
                Debug.LogWarning ("Can't find DebugDisplay");
            }
            else
            {
                debugDisplay.Construct (this);
            }

            // This message is logged before logging is switched off. It is therefore the last line
            // the default logger prints, unless ForceLaunchType turns logging back on for a debug
            // mode.
            Debug.Log (
                Assets.Platform.WebApi.Core.ExtHelpers.ToColorYellow (Application.identifier +
                                                                      " It's production build, without logging..."));
            //заглушу на всякий, чтоб не сбрасывать кучу логов
            Debug.unityLogger.logEnabled = false;
            // Sets LeanTween's capacity to 2000 simultaneous tweens before anything else can start
            // one.
            LeanTween.init (2000);

            // Keeps this object alive across scene loads, and with it every holder that Init
            // parents under it.
            DontDestroyOnLoad (gameObject);
        }

        private void Start ()
        {
            Debug.Log ("[PlatformMain.Start]");
            _faceBook.Init ();

            // Only the first true value of the Facebook flag is taken, and First ends the
            // subscription, so startup is triggered from here exactly once.
            _faceBook.IsInitedReactive.Where (x => x).First ().Subscribe (_ =>
            {
                if (!Equals (debugManager, null))
                {
                    // This subscription has no First, so StartNormal runs again each time the
                    // DebugManager reports inited. Init itself does nothing after its first run.
                    debugManager.IsInitedReactive.Where (x => x).Subscribe (x => { StartNormal (); });
                }
                else
                {
                    StartNormal ();
                }
            });
        }

        private DeviceType GetDeviceType()
        {
            // Converts the pixel size to inches; the length of the resulting vector is the screen
            // diagonal in inches.
            var w = Screen.width / Screen.dpi;
            var h = Screen.height / Screen.dpi;
            var diag = new Vector2(w, h).magnitude;

            // The device is a Tablet only when dpi is above 96 and the diagonal is over 7 inches;
            // everything else is Default. For example, 1536x2048 at 264 dpi gives 5.82 by 7.76
            // inches, a diagonal of about 9.7, so Tablet. 1080x1920 at 420 dpi gives 2.57 by 4.57
            // inches, about 5.2, so Default. If dpi is 0, the division yields infinity or NaN, but
            // the dpi > 96 test still fails, so the result is Default.
            DeviceType res = Screen.dpi > 96 && diag > 7 ? DeviceType.Tablet : DeviceType.Default;
             
            return res;
        }

        private void StartNormal ()
        {
            var deviceType = GetDeviceType();
            Debug.LogFormat ("[PlatformMain.StartNormal] Screen.dpi={0} deviceType={1}", Screen.dpi, deviceType);

            // When the DebugManager reports a forced launch type, this path does nothing.
            // ForceLaunchType then chooses the server and performs the image load and Init
            // instead.
            if (Equals (debugManager, null) || !debugManager.IsLaunchTypeForced)
            {
                Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorGreen ("[PlatformMain.StartNormal] get images"));
                // Init is called for each value the images service emits, but only the first call
                // does any work.
                _imagesService.Init (deviceType)
                    .Subscribe (x => Init ());
            }
        }

        public void ForceLaunchType (ELaunchType mode)
        {
            Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorRed ("[ForceLaunchType] ELaunchType=" + mode));
            // Debug modes turn logging back on and register the SRDebugger bug report service.
            // This part runs even after Init, so debug tools can still be enabled late, while the
            // server choice below cannot change.
            if (mode == ELaunchType.DevDebug || mode == ELaunchType.ProdDebug)
            {
                Debug.unityLogger.logEnabled = true;
                SRDebug.Init ();
                SRF.Service.SRServiceManager.RegisterService<SRDebugger.Services.IBugReportService> (BugReportService.Instance);
                Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorRed (Application.identifier + " DEBUG FORCED ON!"));
                DebugModeForced (this, EventArgs.Empty);
            }

            // Once Init has run, the server and the startup are left untouched; only the debug
            // tooling above can still change.
            if (!isPlatformInitWasRun)
            {
                switch (mode)
                {
                    case ELaunchType.Dev:
                    case ELaunchType.DevDebug:
                        WebApiConfig.Instance.SwitchToDev ();
                        Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorRed ("[ForceLaunchType] WebApiConfig.Instance.SwitchToDev()"));
                        break;

                    case ELaunchType.Prod:
                    case ELaunchType.ProdDebug:
                        WebApiConfig.Instance.SwitchToProd ();
                        Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorRed ("[ForceLaunchType] WebApiConfig.Instance.SwitchToProd()"));
                        break;

                    // Unknown modes fall back to the production server.
                    default:
                        Debug.LogWarning ("Something wrong! Unknown ELaunchType=" + mode);
                        WebApiConfig.Instance.SwitchToProd ();
                        Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorRed ("[ForceLaunchType] WebApiConfig.Instance.SwitchToProd()"));
                        break;
                }

                //отмень отложенный вызов Init()
                if (_startDelayedSceduler != null)
                {
                    _startDelayedSceduler.Dispose ();
                }

                Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorGreen ("[ForceLaunchType] get images"));
                // The device type is measured again here because this path can run without
                // StartNormal having run.
                _imagesService.Init (GetDeviceType())
                    .Subscribe (x => Init ());
            }
        }

        /// <summary>
        /// Builds the platform in a fixed order: find existing parts, create the missing ones, put
        /// the no-connection holder on top, announce PlatformInited, then wait for login. It is
        /// reached through the images service from StartNormal or ForceLaunchType.
        /// </summary>
        private void Init ()
        {
            if (!isPlatformInitWasRun)
            {
                Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorWhite ("PlatformMine.Init"));
                // The flag is set first, so a second call arriving from either startup path only
                // logs a warning.
                isPlatformInitWasRun = true;
                bool isSimpleSoundHelper = false;
                bool isPlatformUICamera = false;
                bool isFaceBookHolder = false;
                bool isLeaderBoardHolder = false;
                bool isInGameSettingHolder = false;
                bool isLoaderHolder = false;
                bool IsNoConnectionHolderHolder = false;
                bool isMiniGamesWinLoseHolder = false;
                bool isInviteFriendsHolder = false;

                // Only root objects of the active scene are searched for a SimpleSoundHelper. A
                // helper nested under another object is not found, and a second one would be
                // created.
                var rootGo = SceneManager.GetActiveScene ().GetRootGameObjects ();

                //search SimpleSoundHelper
                foreach (var point in rootGo)
                {
                    var simpleSoundHelper = point.GetComponent<SimpleSoundHelper> ();
                    if (simpleSoundHelper != null)
                    {
                        Debug.Log ("<color=magenta>SimpleSoundHelper is found. </color>");
                        isSimpleSoundHelper = true;
                        // A found helper is made persistent just like the platform, so scene loads
                        // do not drop it.
                        DontDestroyOnLoad (simpleSoundHelper.gameObject);
                    }
                }

                var platformUICamera = GetComponent<Canvas> ();
                // The UI camera counts as present only if this object's Canvas already has a world
                // camera. It is kept across scenes only when it is a root object, because
                // DontDestroyOnLoad works only on root GameObjects.
                isPlatformUICamera = platformUICamera != null && platformUICamera.worldCamera != null;
                if (isPlatformUICamera)
                {
                    Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorMagenta ("PlatformUICamera is found."));
                    if (platformUICamera.worldCamera.transform.parent == null)
                    {
                        DontDestroyOnLoad (platformUICamera.worldCamera.gameObject);
                    }
                }

                //search faceBookHolder
                foreach (var point in transform.GetChildren ().ToArray ())
                {
                    var faceBookHolder = point.GetComponent<FaceBookHolder> ();
                    if (faceBookHolder != null)
                    {
                        Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorMagenta ("FaceBookHolder is found."));
                        faceBookHolder.OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;
                        isFaceBookHolder = true;
                    }

                    var leaderBoardHolder = point.GetComponent<LeaderBoardHolder> ();
                    if (leaderBoardHolder != null)
                    {
                        Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorMagenta ("LeaderBoardHolder is found."));
                        leaderBoardHolder.OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;
                        isLeaderBoardHolder = true;
                    }

                    var inGameSettingsHolder = point.GetComponent<InGameSettingsHolder> ();
                    if (inGameSettingsHolder != null)
                    {
                        Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorMagenta ("InGameSettingsHolder is found."));
                        inGameSettingsHolder.OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;
                        isInGameSettingHolder = true;
                    }

                    // loader and noConnectionHolder are reassigned for every child, so after the
                    // loop they hold only the last child's component or null. The flags remember
                    // that one was found, and the searches after the loop recover it.
                    loader = point.GetComponent<LoaderHolder> ();
                    if (loader != null)
                    {
                        Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorMagenta ("LoaderHolder is found."));
                        isLoaderHolder = true;
                    }

                    noConnectionHolder = point.GetComponent<NoConnectionHolder> ();
                    if (noConnectionHolder != null)
                    {
                        Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorMagenta ("NoConnectionHolder is found."));
                        IsNoConnectionHolderHolder = true;
                    }

                    var milyGamesWinLoseHolder = point.GetComponent<MiniGamesWinLoseHolder>();
                    if (milyGamesWinLoseHolder != null)
                    {
                        Debug.Log(Assets.Platform.WebApi.Core.ExtHelpers.ToColorMagenta("MiniGamesWinLoseHolder is found."));
                        milyGamesWinLoseHolder.OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;

                        isMiniGamesWinLoseHolder = true;
                    }

                    var inviteFriendsHolder = point.GetComponent<InviteFriendsHolder>();
                    if (inviteFriendsHolder != null)
                    {
                        Debug.Log(Assets.Platform.WebApi.Core.ExtHelpers.ToColorMagenta("InviteFriendsHolder is found."));
                        inviteFriendsHolder.OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;

                        isInviteFriendsHolder = true;
                    }
                }

                //instantiate PlatformUICamera
                if (!isPlatformUICamera && prefabPlatformUICamera != null)
                {
                    Debug.Log ("<color=green>PlatformUICamera is NOT found. Instantiating...</color>");

                    if (prefabPlatformUICamera != null)
                    {
                        var go = Instantiate (prefabPlatformUICamera);
                        go.transform.position = new Vector3 (0, 0, -50);
                        GetComponent<Canvas> ().worldCamera = go.GetComponent<Camera> ();
                        DontDestroyOnLoad (go);
                    }
                    else
                    {
                        Debug.LogWarning ("Can't Instantiate(this.prefabPlatformUICamera) because it is NOT found!");
                    }
                }

                // The push notificator is not created here; it is only looked up on this object,
                // and its log history is printed.
                var pushNotificator = GetComponent<PushNotificator> ();
                if (pushNotificator == null)
                {
                    Debug.LogWarning ("Can't find PushNotificator!!! Please use or update your PlatformMain.prefab !!!");
                }
                else
                {
                    Debug.Log ("===================\n" + pushNotificator.LogHistory + "\n===================");
                }

                //instantiate simple sound helper
                if (!isSimpleSoundHelper && prefabSimpleSoundHelper != null)
                {
                    Debug.Log ("<color=green>SimpleSoundHelper is NOT found. Instantiating...</color>");

                    if (prefabSimpleSoundHelper != null)
                    {
                        // The sound helper is created as a root object and not parented here, so
                        // it needs its own DontDestroyOnLoad.
                        var go = _diContainter.InstantiatePrefab (prefabSimpleSoundHelper);
                        DontDestroyOnLoad (go);
                    }
                    else
                    {
                        Debug.LogWarning ("Can't Instantiate(this.prefabSimpleSoundHelper) because it is NOT found!");
                    }
                }

                //instantiate faceBookHolder
                if (IsFaceBookEnable && !isFaceBookHolder)
                {
                    Debug.Log ("<color=green>FaceBookHolder is NOT found. Instantiating...</color>");
                    var go = _diContainter.InstantiatePrefab (prefabFaceBook);
                    // SetParent without the false argument keeps the world position while
                    // re-parenting, unlike most holders below, which keep their local values.
                    go.transform.SetParent (transform);
                    go.transform.ResetLocal ();
                    go.GetComponent<FaceBookHolder>().OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;
                }

                //instantiate leaderBoardHolder
                if (IsLeaderBoardEnable && !isLeaderBoardHolder)
                {
                    Debug.Log ("<color=green>LeaderBoardHolder is NOT found. Instantiating...</color>");
                    var go = _diContainter.InstantiatePrefab (prefabLeaderBoard);
                    go.transform.SetParent (transform, false);
                    go.transform.ResetLocal ();
                    go.GetComponent<LeaderBoardHolder>().OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;
                }

                //instantiate inGameSettingsHolder
                if (IsInGameSettingEnable && !isInGameSettingHolder)
                {
                    Debug.Log ("<color=green>InGameSettingsHolder is NOT found. Instantiating...</color>");
                    var go = _diContainter.InstantiatePrefab (prefabInGameSetting);
                    go.transform.SetParent (transform, false);
                    go.transform.ResetLocal ();
                    go.GetComponent<InGameSettingsHolder>().OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;
                }

                //instantiate store
                Debug.Log ("PlatformMain: Initializing store. Store prefab excisting: " + (prefabStore != null));
                // The store has no check for an existing holder, so it is created whenever its
                // prefab is assigned.
                if (prefabStore != null)
                {
                    Debug.Log ("Instantiating store prefab");
                    var go = _diContainter.InstantiatePrefab (prefabStore);
                    go.transform.SetParent (transform, false);
                    go.transform.ResetLocal ();
                }

                //instantiate MiniGamesWinLose
                if(IsMiniGamesWinLoseEnable && !isMiniGamesWinLoseHolder)
                {
                    Debug.Log("<color=green>MiniGamesWinLoseHolder is NOT found. Instantiating...</color>");
                    var go = _diContainter.InstantiatePrefab(prefabMiniGamesWinLose);
                    go.transform.SetParent(transform, false);
                    go.transform.ResetLocal();
                    go.GetComponent<MiniGamesWinLoseHolder>().OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;
                }

                //instantiate InviteFriends
                if(IsInviteFriendsEnable && !isInviteFriendsHolder)
                {
                    Debug.Log("<color=green>PrefabInviteFriends is NOT found. Instantiating...</color>");
                    var go = _diContainter.InstantiatePrefab(prefabInviteFriends);
                    go.transform.SetParent(transform, false);
                    go.transform.ResetLocal();
                    go.GetComponent<InviteFriendsHolder>().OnNeedShowHideDimmLayer += OnNeedShowHideDimmLayerHandler;
                }

                //instantiate loaderHolder
                if (IsLoaderEnable && !isLoaderHolder)
                {
                    Debug.Log ("<color=green>LoaderHolder is NOT found. Instantiating...</color>");
                    var go = _diContainter.InstantiatePrefab (prefabLoader);
                    go.transform.SetParent (transform, false);
                    go.transform.ResetLocal ();
                    loader = go.GetComponent<LoaderHolder>();
                }

                // This fallback searches this object and its active descendants. It covers a
                // loader found earlier in the loop but overwritten by a later child, and one
                // nested deeper than a direct child. If nothing is found, loader stays null and
                // DestroyLoader later only warns.
                if (loader == null)
                {
                    loader = transform.GetComponentInChildren<LoaderHolder>();
                }

                //instantiate Prefab_NoConnectionHolder
                if (IsNoConnectionHolderEnable && !IsNoConnectionHolderHolder)
                {
                    Debug.Log ("<color=green>NoConnectionHolder is NOT found. Instantiating...</color>");
                    var go = _diContainter.InstantiatePrefab (prefabNoConnectionHolder);
                    go.transform.SetParent (transform);
                    go.transform.ResetLocal ();
                    noConnectionHolder = go.GetComponent<NoConnectionHolder>();
                }

                if (noConnectionHolder == null)
                {
                    noConnectionHolder = transform.GetComponentInChildren<NoConnectionHolder>();
                }

                if (noConnectionHolder != null)
                {
                    // As the last sibling, it is drawn after, and so above, the other UI under
                    // this object, including the holders just added.
                    noConnectionHolder.transform.SetAsLastSibling();
                }
                else
                {
                    Debug.LogWarning ("Can't find noConnectionHolder!!!");
                }

                Debug.Log (Assets.Platform.WebApi.Core.ExtHelpers.ToColorGreen ("PlatformMain: Plugin initialization completed"));

                // The obsolete event and the reactive flag are raised together, so old and new
                // subscribers both hear it.
                PlanformInitialized (this, EventArgs.Empty);
                _platformInited.Value = true;

                // There is no First here, so every true login value starts feature setup again.
                _authService.LoginObservable.Where (r => r).Subscribe (_ =>
                {
                    // PlatformReady is set only from this callback, so it stays false until the
                    // features service calls back.
                    _featuresService.Init (() =>
                    {
                        _platformReady.SetValueAndForceNotify (true);
                        if (_isBonusGamesEnabled)
                        {
                            // The model is resolved from PlatformInstaller's static container on
                            // every ready. With the flag off, BonusGamesModel stays null.
                            _bonusGamesModel.Value =
                                PlatformInstaller.DiContainer.Resolve<BonusGamesModel> ();
                        }

                    });
                });
            }
            else
            {
                Debug.LogWarning ("something wrong! platform initialisation alredy started...");
            }
        }

        /// <summary>
        /// Every wired holder shares this one handler and this one layer, so whichever holder calls
        /// last decides whether the dim layer is shown.
        /// </summary>
        private void OnNeedShowHideDimmLayerHandler (bool isActive)
        {
            dimmLayer.SetActive (isActive);
        }

        public CustomStoresManager StoreManager
        {
            get
            {
                // Looked up on each access, including inactive children, so the purchaser is found
                // even while its object is disabled. A warning is logged and null returned when it
                // is absent.
                var purchaser = GetComponentInChildren<PurchaserInitializer> (true);
                if (purchaser)
                {
                    return purchaser.StoresManager;
                }

                Debug.LogWarning ("Something wrong!!! Can't find purchaserInitializer!");
                return null;
            }
        }

        public void ShowStore ()
        {
            Debug.Log ("PlatformMain: ShowStore()");
            // Opening means activating the Store's game object, which is found among the children
            // even when inactive. Nothing is deactivated here.
            var appContextHolder = GetComponentInChildren<StoreComponent.Scripts.Store> (true);
            if (appContextHolder)
            {
                Debug.Log ("PlatformMain: Store was found. Opening...");
                appContextHolder.gameObject.SetActive (true);
            }
            else
            {
                Debug.LogError ("PlatformMain: Store wasn't found or assigned to Platform prefab");
            }
        }

        public void ShowLeaderBoard ()
        {
            Debug.Log ("PlatformMain: ShowLeaderBoard()");
            // The leaderboard, invite-friends and settings popups are opened through injected
            // services rather than through child holders.
            _leaderBoard.ShowTopListPopup ();
        }

        public void ShowInviteFriendsPopup()
        {
            Debug.Log("PlatformMain: ShowInviteFriendsPopup()");
            _inviteFriendsController.ShowInvitePopup();
        }

        public void ShowInGameSettings ()
        {
            Debug.Log ("PlatformMain: ShowInGameSettings()");
            _inGameSettings.ShowInGameSettingsPopup ();
        }

        public void ShowMiniGameWinLosePopup(long prize, bool isWon, MultiBonusData data, 
            string linkName, string linkdescription, string linkCaption, Action onCloseCallback,
            string titleWin = "GROOVY", string customColor = "")
        {
            Debug.Log("PlatformMain: ShowMiniGameWinLosePopup()");
            // The holder is searched among the children, inactive ones included, on each call, and
            // every argument is forwarded unchanged. When no holder exists, an error is logged and
            // onCloseCallback is not invoked by this method.
            var holder = GetComponentInChildren<MiniGamesWinLoseHolder>(true);
            if (holder)
            {
                Debug.Log("PlatformMain: MiniGamesWinLoseHolder was found. Opening...");
                holder.ShowPopup(prize, isWon, data, linkName, linkdescription, linkCaption, onCloseCallback,titleWin, customColor);
            }
            else
            {
                Debug.LogError("PlatformMain: MiniGamesWinLoseHolder wasn't found or assigned to Platform prefab");
            }
        }

        /// <summary>
        /// Becomes true once the loader fade completes. It is exposed as a writable
        /// IReactiveProperty, so other code can set it too.
        /// </summary>
        private readonly BoolReactiveProperty _isLoaderDestroyed = new BoolReactiveProperty (false);

        public IReactiveProperty<bool> IsLoaderDestroyed
        {
            get { return _isLoaderDestroyed; }
        }

        /// <summary>
        /// Calls PreDestroy first, then fades the loader's CanvasGroup alpha to 0 over half a
        /// second with DOTween. Only when the fade completes is the loader destroyed and
        /// IsLoaderDestroyed raised.
        /// </summary>
        public void DestroyLoader ()
        {
            if (loader != null)
            {
                Debug.Log ("PlatformMain: DestroyLoader()");
                loader.PreDestroy ();
                var cg = loader.gameObject.GetComponentOrAdd<CanvasGroup> ();
                cg.DOFade (0, 0.5f).OnComplete (() =>
                {
                    if (loader.gameObject != null)
                    {
                        Destroy (loader.gameObject);
                    }
                    _isLoaderDestroyed.Value = true;
                });
            }
            else
            {
                // After a completed destroy, Unity's overloaded null comparison treats the
                // destroyed loader as null, so later calls end here.
                Debug.LogWarning ("PlatformMain: Can't destroy loader, because its already null!!!");
            }
        }

        public CurrencyIconHelper CurrencyIcon
        {
            // Fetched from this object on every access; returns null if the component is missing.
            get { return GetComponent<CurrencyIconHelper>(); }
        }

        private IDisposable _startDelayedSceduler;
    }
}
