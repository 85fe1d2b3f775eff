/*
 * Feeds PetAvatarModel with pet items, the user's inventory ids, levels and the active avatar, and
 * forwards avatar picks from the window to SkUserService. OnBind resolves services from the DI
 * containers and models from Core, then binds the models to the mediator. OnStart must come after
 * it, since it uses those fields. Every non-null current user triggers fetches of all items and
 * all levels into two subjects that CombineLatest pairs. A pair is applied only when its levels
 * are non-empty and the lobby has at least one location.
 */
using System;
using System.Linq;
using Assets.Platform;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.View.Windows.PetSelection;
using Core;
using JetBrains.Annotations;
using Model;
using UniRx;

namespace Controller
{
    public class PetSelectionController : OneMediationController<Mediator.PetSelectionWindowMediator, PetSelectionWindow, GameSessionModel>
    {
        /// <summary>
        /// These stay null until OnBind runs, or, for _lobby, until LobbyModel is first read.
        /// </summary>
        [CanBeNull] private UsersModel               _usersModel;
        [CanBeNull] private PetAvatarModel           _petAvatarModel;
        [CanBeNull] private TutorialModel            _tutorialModel;
        [CanBeNull] private ItemsService             _itemsService;
        [CanBeNull] private SkUserService            _skUserService;
        [CanBeNull] private LevelsService            _levelsService;
        [CanBeNull] private LobbyModel               _lobby;
        
        /// <summary>
        /// CombineLatest emits nothing until each subject has emitted once, then emits on every
        /// later emission from either.
        /// </summary>
        private readonly Subject<System.Collections.Generic.List<ItemViewModel>> petItemsStream = new Subject<System.Collections.Generic.List<ItemViewModel>>();
        private readonly Subject<Levels[]>                       levelsStream   = new Subject<Levels[]>();
        
        private class PetItemsToLevels
        {
            public System.Collections.Generic.List<ItemViewModel> petItems;
            public Levels[] levels;
        }

        public PetSelectionController(ICoreProvider coreProvider) : base(coreProvider)
        {
        }

        private LobbyModel LobbyModel
        {
            get
            {
                // Resolved once and cached; Core binds its own LobbyModel instance into this
                // container, so both refer to the same model.
                return _lobby ?? (_lobby = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<LobbyModel>());
            }
        }

        public override void OnBind()
        {
            base.OnBind();
            _itemsService = Assets.Platform.PlatformInstaller.DiContainer.Resolve<ItemsService>();
            _skUserService = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SkUserService>();
            _levelsService = Assets.Platform.PlatformInstaller.DiContainer.Resolve<LevelsService>();

            _petAvatarModel = Core.GetModel<PetAvatarModel>();
            _usersModel = Core.GetModel<UsersModel>();
            _tutorialModel = Core.GetModel<TutorialModel>();

            Mediator.BindModel(_usersModel);
            Mediator.BindModel(_petAvatarModel);
            Mediator.BindModel(_tutorialModel);
        }

        public override void OnStart()
        {
            base.OnStart();

            // Removing before adding keeps a single handler if OnStart runs more than once.
            Mediator.OnPetAvatarSelected -= OnPetAvatarSelected;
            Mediator.OnPetAvatarSelected += OnPetAvatarSelected;

            var disposable = _usersModel.CurrentUser
                                        .Where(u => u != null)
                                        .Subscribe(u =>
                                                   {
                                                       _itemsService.GetAll(itemsList =>
                                                                            {
                                                                                petItemsStream.OnNext(itemsList);
                                                                            });
   
                                                       // Sent before the levels request, so items for a new
                                                       // user that arrive first pair with this empty array
                                                       // and are filtered out below instead of pairing with
                                                       // the previous user's levels.
                                                       levelsStream.OnNext(new Levels[0]);
                                                       _levelsService.GetAll(levels =>
                                                                             {
                                                                                 levelsStream.OnNext(levels);
                                                                             });
                                                   });

            DisposeAtDestroy(disposable);

            var combinedStreams = petItemsStream.CombineLatest(levelsStream,
                                                               (petItems, levels) =>
                                                               {
                                                                   var petItemsToLevels = new PetItemsToLevels();
                                                                   petItemsToLevels.petItems = petItems;
                                                                   petItemsToLevels.levels = levels;
                                                                   return petItemsToLevels;
                                                               });

            DisposeAtDestroy(combinedStreams.Where(petItemsToLevels => petItemsToLevels.levels.Length != 0)
                                            .Subscribe(petItemsToLevels =>
                                                       {
                                                           var currentUser = _usersModel.CurrentUser.Value;
                                                           // The user and inventory ids are read when the pair
                                                           // arrives, not when the locations later become
                                                           // ready.
                                                           var inventoryIds = currentUser.Inventory.Select(inventoryItem => inventoryItem.ItemId).ToArray();

                                                           // First() takes a single matching locations
                                                           // emission, so SetData runs at most once per pair,
                                                           // as soon as locations exist.
                                                           LobbyModel.LocationsObservable
                                                                     .Where(l => l != null && l.Count > 0)
                                                                     .First()
                                                                     .Subscribe(_ =>
                                                                                {
                                                                                    _petAvatarModel.SetData(petItemsToLevels.petItems, inventoryIds, petItemsToLevels.levels, currentUser.ActiveAvatarItemId);
                                                                                });
                                                       }));
        }

        private void OnPetAvatarSelected(string itemId)
        {
            _skUserService.SetActiveAvatar(itemId);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unhooks the window event subscribed in OnStart.
            Mediator.OnPetAvatarSelected -= OnPetAvatarSelected;
        }
    }

}
