/*
 * Registers the platform's services, models and controllers in Zenject's container when the
 * installer runs, almost all as single shared instances. PlatformMain and SimpleSoundHelper are
 * found in the scene with FindObjectOfType and bound as those existing objects. The container is
 * also published through a static property for code that is not injected. Zenject calls Initialize
 * on types bound to IInitializable once installation and injection are done.
 */
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.ForceUpdate;
using Assets.Platform.ImageCacher;
using Assets.Platform.InGameSettings.Scripts;
using Assets.Platform.InviteFriends.Scripts.Controllers;
using Assets.Platform.InviteFriends.Scripts.Models;
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using Assets.Platform.LeaderBoard.Scripts;
using Assets.Platform.MiniGames;
using Assets.Platform.PushwooshNotifications;
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.MiniGamesServices;
using UnityEngine;
using Zenject;

namespace Assets.Platform
{
  public class PlatformInstaller : MonoInstaller
  {
    private PlatformMain platformMain;
    private SimpleSoundHelper simpleSoundHelper;

    /// <summary>
    /// Reassigned on every install, and null until InstallBindings has run.
    /// </summary>
    public static DiContainer DiContainer { get; private set; }

    public override void InstallBindings()
    {
      // PlatformMain must be present in the scene, because its component is read below for the
      // push notifier and a null reference there would throw.
      platformMain = FindObjectOfType<PlatformMain>();

      DiContainer = Container;
      Debug.Log("PlatformInstaller launched".ToColorYellow());

      // Web API
      Container.Bind<FeaturesService>().AsSingle();
      Container.Bind<BonusGamesSettingsService>().AsSingle();
      Container.Bind<ApplicationService>().AsSingle();
      Container.Bind<AuthService>().AsSingle();
      Container.Bind<BonusesService>().AsSingle();
      Container.Bind<ImagesService>().AsSingle();

      Container.Bind<WebImageCacher>().AsSingle();

      Container.Bind<ItemsService>().AsSingle();
      Container.Bind<LeaderboardService>().AsSingle();
      Container.Bind<SettingsService>().AsSingle();
      Container.Bind<StoreService>().AsSingle();
      Container.Bind<PlatformUserService>().AsSingle();
      Container.Bind<ReportingService>().AsSingle();

      // Core managers
      Container.Bind<InGameSettingsModel>().AsSingle();
      Container.Bind<FaceBook>().AsSingle();

      Container.Bind<LeaderBoard.Scripts.LeaderBoard>().AsSingle();

      // Connection
      Container.Bind<ConnectionManager>().AsSingle();
      Container.Bind<HttpProxy>().AsSingle();
      // Bonus manager

      Container.Bind<BonusManager>().AsSingle();

      // Levels
      Container.Bind<LevelsService>().AsSingle();

      // MiniGames
      Container.Bind<BonusGameService>().AsSingle();
      Container.Bind<BonusGamesModel>().AsSingle();
      // Binds the config's existing static instance instead of letting the container create one.
      Container.Bind<IBonusGamesConfig>().FromInstance(BonusGamesConfig.Instance).AsSingle();
      Container.Bind<BonusGamesLoaderBase>().AsSingle();

      Container.Bind<FacebookEventManager>().AsSingle();

      Container.Bind<ForceUpdateChecker>().AsSingle();

      Container.Bind<HttpConnectionChecker>().AsSingle();

      Container.Bind<InviteFriendsController>().AsSingle();
      Container.Bind<FBFriendsModel>().AsSingle();
      // The concrete bind and the interface bind are separate AsSingle bindings; AsSingle keeps
      // one instance per concrete type, so both give the same model.
      Container.Bind<IFBFriendsModel>().To<FBFriendsModel>().AsSingle();

      Container.Bind<FBJoinedFriendsModel>().AsSingle();
      Container.Bind<IFBJoinedFriendsModel>().To<FBJoinedFriendsModel>().AsSingle();
      Container.Bind<JoinedFriendsController>().AsSingle();
      // Follows the same pattern as the friends models above, so the instance Zenject initializes
      // is the one injected by its concrete type.
      Container.Bind<IInitializable>().To<JoinedFriendsController>().AsSingle();

      //sound
      simpleSoundHelper = FindObjectOfType<SimpleSoundHelper>();
      // Binds the scene's existing SimpleSoundHelper, so the scene must contain one before
      // installation.
      Container.Bind<SimpleSoundHelper>().FromInstance(simpleSoundHelper).AsSingle();

      // Pushwoosh
      var pushNotificator = platformMain.GetComponent<PushNotificator>();
      // The push notifier is optional; without that component on PlatformMain, no startup
      // initialization is registered for it.
      if (pushNotificator != null) {
        Container.Bind<IInitializable>().FromInstance(pushNotificator).AsSingle();
      }

      // Systems
      Container.Bind<PlatformMain>().FromInstance(platformMain).AsSingle();
    }
  }
}
