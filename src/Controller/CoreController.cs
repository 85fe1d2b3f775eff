/*
 * Drives session start-up. OnBind gathers models from the core provider and services from the
 * platform and loader DI containers, and shares the AllDataCollected flag with the runtime links
 * model. OnStart waits until Facebook reports itself initialised, links Facebook login and logout
 * to the auth service, tracks device orientation, and starts login. After a successful login the
 * profile goes into the user and session models. Once the platform, locations, inventory, products
 * and image cache are ready, the loader is destroyed and AllDataCollected notifies. Later logins
 * only refresh the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform;
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.ImageCacher;
using Assets.Platform.LeaderBoard.Scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Models.Common;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.WebApi;
using Core;
using Facebook.Unity;
using JetBrains.Annotations;
using Model;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Controller
{

    public class CoreController : ControllerBase
    {
        private GameSessionModel _sessionModel;
        private UsersModel _users;

        private LeaderBoard _leaderBoard;
        private AuthService _authService;
        private SkReportingService _skReportingService;
	    private PlatformMain _platformMain;
	    private FaceBook _faceBook;
	    private LobbyModel _lobbyModel;
	    private ItemsModel _itemsModel;
	    private RuntimeLinksModel _runtimeLinksModel;
	    private WebImageCacher _webImageCacher;

	    /// <summary>
	    /// Set true with forced notification once start-up data and images are loaded. OnBind hands
	    /// this same instance to RuntimeLinksModel, so both observe one flag.
	    /// </summary>
	    public ReactiveProperty<bool> AllDataCollected = new ReactiveProperty<bool>(false);

        public CoreController(ICoreProvider coreProvider)
            : base(coreProvider)
        {

        }

        public override void OnBind()
        {
            base.OnBind();

            _sessionModel = Core.GetModel<GameSessionModel>();
            _users = Core.GetModel<UsersModel>();

            _leaderBoard = PlatformInstaller.DiContainer.Resolve<LeaderBoard>();
            _authService = PlatformInstaller.DiContainer.Resolve<AuthService>();
            _skReportingService = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
	        _platformMain = PlatformInstaller.DiContainer.Resolve<PlatformMain>();
	        _faceBook = PlatformInstaller.DiContainer.Resolve<FaceBook>();
	        _webImageCacher = PlatformInstaller.DiContainer.Resolve<WebImageCacher>();
	        _lobbyModel = Core.GetModel<LobbyModel>();
	        _itemsModel = Core.GetModel<ItemsModel>();
	        _runtimeLinksModel = Core.GetModel<RuntimeLinksModel>();
	        _runtimeLinksModel.AllDataCollected = AllDataCollected;
        }

        public override void OnStart()
		{
			base.OnStart();

		    Utils.Log.D("Wating for FB init...");
		    // When no PlatformMain exists in the scene, Facebook init is started here so that
		    // IsInitedReactive can still become true and the rest of start-up runs.
		    var nullPlatform = Object.FindObjectOfType<PlatformMain>();
		    if (nullPlatform == null)
		    {
		        Debug.LogError("Platform not found! You have to start from scene LoaderKS.unity");
	            _faceBook.Init();
		    }
		    _faceBook.IsInitedReactive.Where(r => r)
		        .Subscribe(_ =>
		        {
                    // Reports a repeat Facebook login only when the session already has a user,
                    // which happens after the first profile load.
                    _faceBook.OnLoginSuccessEvent += delegate (AccessToken fbRes)
		            {
		                if (_sessionModel != null && _sessionModel.MyUser.Value != null)
		                {
		                    _skReportingService.Multiple_FacebookLogin();
		                }
		            };
		            Core.Context.InputContext.OnDeviceOrientationChanged += InputContext_OnDeviceOrientationChanged;
		            Utils.Log.D("Let start");
		            SubscribeToFacebookEvents();
		            Login();
		        });

            // After a leaderboard prize is used the profile is refreshed, with no callback given.
            _leaderBoard.PrizeUsed += (sender, args) => Core.Context.UpdateUserProfile(null);


        }

        private void SubscribeToFacebookEvents()
        {
            // A Facebook login runs the auth login again, so LoginObservable emits and the
            // subscribers in Login and OnLoginAndProfileUpdateSuccessed react.
            _faceBook.OnLoginSuccessEvent += delegate (AccessToken fbRes)
            {
                
                _authService.Login();
            };

            _faceBook.OnLogoutSuccessEvent += delegate
            {
                // After a Facebook logout, auth login runs again once FacebookLogout calls back.
                _authService.FacebookLogout(() =>
                {
                    _authService.Login();
                });
            };
        }

		private void Login()
		{
			// Subscribed before the _authService.Login() call at the end, so the handler is in
			// place when login is triggered. Every true value runs the whole setup again.
			_authService.LoginObservable.Where(s => s)
				.Subscribe(_ =>
				{
					Core.Context.ShopContext.Init(Core);
					Core.Context.UpdateUserProfile(p =>
					{
					    SpriteLoader.Instance.RemoveSprite(p.UserPicUrl());
						_users.SetCurrUserId(p.UserId);
						_users.InsertOrUpdateUser(p);

						_sessionModel.MyUser.Value = p.UserId;
						_sessionModel.SetGameState(EGameState.Lobby);

						_leaderBoard.Init("coins");

					    _webImageCacher.SubscribeOrUpdateImages();
                        
					    // Pairs each platform-ready value with the latest lobby locations list.
					    IObservable<ReadyLocations<bool, List<LocationItemInfo>>> locationsObservable = _platformMain.PlatformReady.CombineLatest(_lobbyModel.LocationsObservable, (b, i) => new ReadyLocations<bool, List<LocationItemInfo>>(b, i));


                        ShopContext shopContext = (ShopContext)Core.Context.ShopContext;
					    if (shopContext != null)
					    {
						    // The arguments are swapped into ProductsAndItems as (products, inventory items).
						    IObservable<ProductsAndItems<Product[], List<InventoryItem>>> buyItemsObservable = _itemsModel.InventoryItems.CombineLatest(shopContext.ProductsObservable, (f, b) => new ProductsAndItems<Product[], List<InventoryItem>>(b, f));

						    // Readiness needs the platform ready and non-empty locations,
						    // inventory items and products. First() makes the step below run once,
						    // even if these values change later.
						    locationsObservable.CombineLatest(buyItemsObservable, (b, g) =>
							    new ReadyFlag<bool>(b.isReady && b.locations != null && b.locations.Any() && g.items != null && g.items.Any() && g.products != null && g.products.Any())
							)
							    .Where(x => x.Ready)
							    .First()
							    .Subscribe((ReadyFlag<bool> tuple) =>
							    {
							        // Then waits for image-cache progress to reach 1.0 before
							        // destroying the loader and forcing AllDataCollected to
							        // notify.
							        _webImageCacher.Progress.Where(progress => progress >= 1f).First().Subscribe(progress =>
							        {
							            _platformMain.DestroyLoader();
							            AllDataCollected.SetValueAndForceNotify(true);
							        });
							    });
					    }
                        OnLoginAndProfileUpdateSuccessed();
					});
				});
			_authService.Login();
		}

        private void OnLoginAndProfileUpdateSuccessed()
		{
			// Skip(1) drops the first value this subscription receives, so only later true logins
			// refresh the profile. The current user is replaced only when the user id differs.
			_authService.LoginObservable.Skip(1)
				.Where(s => s)
				.Subscribe(_ =>
				{
					Core.Context.UpdateUserProfile(skprofile =>
					{
						if (_users.CurrUserId != skprofile.UserId)
						{
							_users.SetCurrUserId(skprofile.UserId);
							_users.InsertOrUpdateUser(skprofile);
						}
					});
				});
		}

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the orientation handler added in the Facebook-ready callback in OnStart.
            Core.Context.InputContext.OnDeviceOrientationChanged -= InputContext_OnDeviceOrientationChanged;
        }

        private void InputContext_OnDeviceOrientationChanged(DeviceOrientation orientation)
        {
            _sessionModel.DeviceOrientation = orientation;
        }
    }
    
}
