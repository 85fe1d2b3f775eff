/*
 * Owns the game's models and controllers, created in a fixed order in the constructor, and drives
 * their lifecycle. Each model is also bound into SKLoaderInstaller's DI container as a single
 * instance, so code resolving from that container gets the objects Core holds. OnInit runs model
 * OnInit then controller OnBind and must precede OnStart, which runs controller OnStart, because
 * controllers such as PetSelectionController use in OnStart the fields set in OnBind.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models.Common;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Controller;
using Model;
using UnityEngine;
using SKLoaderInstaller = Assets.Scripts.SKLoaderInstaller;

namespace Core
{
    public class Core : ICoreProvider
    {
        private readonly List<ModelBase> models = new List<ModelBase>();
        private readonly List<ControllerBase> controllers = new List<ControllerBase>();

        public ICoreContext Context
        {
            get;
            private set;
        }

        public Core(ICoreContext context)
        {
            // Disables multi-touch globally, so Unity reports at most one touch.
            Input.multiTouchEnabled = false;
            Context = context;

            models.Add(new GameSessionModel());
            models.Add(new ResourcesModel());
            models.Add(new RuntimeLinksModel());
            models.Add(new MultiplayerModel());
            models.Add(new UsersModel());
            models.Add(new LobbyModel());
            models.Add(new PetAvatarModel());
            models.Add(new ItemsModel());
            models.Add(new TutorialModel());

            controllers.Add(new GuiRootController(this));
            controllers.Add(new LobbyWindowController(this));
            controllers.Add(new GamePlayWindowController(this));
            controllers.Add(new GameResultWindowController(this));
            controllers.Add(new VfxWindowController(this));
            controllers.Add(new FindRoomController(this));
            controllers.Add(new PetSelectionController(this));
            controllers.Add(new TutorialController(this) );
            controllers.Add(new CoreController(this));

            // These must follow the models.Add calls, since GetModel looks each instance up in
            // that list.
            SKLoaderInstaller.DiContainer.Bind<GameSessionModel>().FromInstance(GetModel<GameSessionModel>()).AsSingle();
            SKLoaderInstaller.DiContainer.Bind<ResourcesModel>().FromInstance(GetModel<ResourcesModel>()).AsSingle();
            SKLoaderInstaller.DiContainer.Bind<RuntimeLinksModel>().FromInstance(GetModel<RuntimeLinksModel>()).AsSingle();
            SKLoaderInstaller.DiContainer.Bind<MultiplayerModel>().FromInstance(GetModel<MultiplayerModel>()).AsSingle();
            SKLoaderInstaller.DiContainer.Bind<UsersModel>().FromInstance(GetModel<UsersModel>()).AsSingle();
            SKLoaderInstaller.DiContainer.Bind<LobbyModel>().FromInstance(GetModel<LobbyModel>()).AsSingle();
            SKLoaderInstaller.DiContainer.Bind<PetAvatarModel>().FromInstance(GetModel<PetAvatarModel>()).AsSingle();
            SKLoaderInstaller.DiContainer.Bind<ItemsModel>().FromInstance(GetModel<ItemsModel>()).AsSingle();
            SKLoaderInstaller.DiContainer.Bind<TutorialModel>().FromInstance(GetModel<TutorialModel>()).AsSingle();
        }

        public void OnInit ()
        {
            Debug.Log("Core Init");

            foreach (var model in models)
            {
                model.OnInit();
            }

            foreach (var controller in controllers)
            {
                controller.OnBind();
            }
        }

        public void OnDestroy ()
        {
            Debug.Log("Core Destroy");

            // Models are torn down before controllers, the same order OnInit uses.
            foreach (var model in models)
            {
                model.OnDestroy();
            }

            foreach (var controller in controllers)
            {
                controller.OnDestroy();
            }
        }

        public void OnStart()
        {
            Debug.Log("Core Start");

            foreach (var controller in controllers)
            {
                controller.OnStart();
            }
        }

        public T GetModel<T>() where T : ModelBase
        {
            // Linear scan returning the first model that is T or a subclass, or null when none
            // matches.
            return models.FirstOrDefault(m => m is T) as T;
        }
    }
}
