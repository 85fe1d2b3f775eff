/*
 * Registers the game's web services, item helper, sound helper and the player-stats and rate-us
 * window stacks in the Zenject container as singletons. The container is also stored in a static
 * property, so code built outside injection, such as TutorialController and ShopContext, can
 * resolve these services directly. Scene components are looked up while bindings run and bound as
 * fixed instances. The other types are left for the container to construct when first resolved.
 */
using Assets.Platform.Common;
using Assets.Platform.PlayerStats.Scripts;
using Assets.Platform.WebApi.Core;
using Assets.Scripts.Controllers.Windows;
using Assets.Scripts.Helpers;
using Assets.Scripts.Mediator.Windows;
using Assets.Scripts.Models.Common;
using Assets.Scripts.View.Windows;
using Assets.Scripts.View.Windows.PlayerStats;
using Assets.Scripts.WebApi;
using Controller;
using UnityEngine;
using Zenject;

namespace Assets.Scripts
{
    public class SKLoaderInstaller : MonoInstaller
    {
        /// <summary>
        /// Set at the start of InstallBindings and null until then, so any static Resolve through
        /// it works only after this installer has run.
        /// </summary>
        public static DiContainer DiContainer { get; private set; }

        private SimpleSoundHelperKS simpleSoundHelper;

        public override void InstallBindings()
        {
            // Assigned before the bindings so the static handle exists even if a later binding
            // step throws.
            DiContainer = Container;
            
            Debug.Log("SKLoaderInstaller launched".ToColorRed());
            Container.Bind<SkReportingService>().AsSingle();
            Container.Bind<SkLocationService>().AsSingle();
            Container.Bind<SkUserService>().AsSingle();
            Container.Bind<SkMatchService>().AsSingle();
            Container.Bind<ItemsHelper>().AsSingle();
            
            // The sound helper must already be in the scene when bindings run, because the lookup
            // happens here rather than on resolve.
            simpleSoundHelper = FindObjectOfType<SimpleSoundHelperKS>();
            Container.Bind<SimpleSoundHelperKS>().FromInstance(simpleSoundHelper).AsSingle();

            // The view is found in the scene now and bound as that exact instance, so the mediator
            // and controller resolved later share it.
            var playerStatsView = PlatformTools.FindObject<PlayerStatsWindow>();
            Container.Bind<PlayerStatsWindow>().FromInstance(playerStatsView).AsSingle();
            Container.Bind<PlayerStatsWindowMediator>().AsSingle();
            // The interface binding and the concrete binding are separate bindings; AsSingle keeps
            // one instance per concrete type, so they share it.
            Container.Bind<IPlayerStatsWindowMediatorBase>().To<PlayerStatsWindowMediator>().AsSingle();
            Container.Bind<PlayerStatsWindowController>().AsSingle();
            Container.Bind<PlayerStatsWindowModel>().AsSingle();
            
            var rateUs = PlatformTools.FindObject<RateUsView>();
            Container.Bind<RateUsView>().FromInstance(rateUs).AsSingle();
            Container.Bind<RateUsMediator>().AsSingle();
            Container.Bind<RateUsController>().AsSingle();
        }
    }
}
