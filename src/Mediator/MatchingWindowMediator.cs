/*
 * Drives the matchmaking window from the combined game-session and multiplayer states. While the
 * game is in FindRoom, the Prepare, Matching and MatchingFinished states open the window, lock its
 * buttons and then reveal the opponent. When the session leaves FindRoom, the window closes. The
 * location, prize and fee come from the multiplayer model's current location. The opponent gets a
 * random avatar that their level allows. An Escape-key poll mirrors the Cancel button.
 * Subscriptions are registered with DisposeAtDestroy, so they live as long as the mediator.
 */
using Zenject;
using System;
using System.Linq;
using Mediator;
using UniRx;
using Model;
using UnityEngine;
using Assets.Platform.WebApi.Core;

namespace Mediator {

    public class MatchingWindowMediator : RuntimeMediator<Assets.Scripts.View.Windows.MatchingWindow> {

        private GameSessionModel sessionModel;

        private MultiplayerModel multiplayer;

        private UsersModel users;

        public MatchingWindowMediator(Assets.Scripts.View.Windows.MatchingWindow view, GameSessionModel model) : base (view)
        {
            this.sessionModel = model;
        }

        /// <summary>
        /// The add and remove accessors forward to the view's delegate, so handlers are stored on
        /// the view and the mediator keeps no list of its own.
        /// </summary>
        public event Action OnPlayClicked
        {
            add { this.View.onPlayBtnClicked += value; }
            remove { this.View.onPlayBtnClicked -= value; }
        }

        public event Action OnCancelBtnClicked
        {
            add {   this.View.onCancelBtnClicked += value;              }
            remove{ this.View.onCancelBtnClicked -= value;              }
        }

        private SimpleSoundHelperKS soundHelper;

        private TutorialModel turialModel;

        /// <summary>
        /// OnStart reads this.multiplayer, so a MultiplayerModel has to be bound before OnStart
        /// runs.
        /// </summary>
        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);

            if (model is MultiplayerModel)
            {
                this.multiplayer = model as MultiplayerModel;
            }
        }

        private Assets.Scripts.Models.PetSelection.PetAvatarModel petAvatarModel;

        public override void OnStart()
        {
            base.OnStart();

            this.soundHelper = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            // CombineLatest emits nothing until both streams have produced a value, and after that
            // it emits on every change of either one, pairing it with the latest value of the
            // other.
            this.DisposeAtDestroy(this.sessionModel.GameState.CombineLatest(this.multiplayer.MultiplayerStateObservable, (g, m) => { return new Tuple<EGameState, EMultiplayerState>(g, m); })
                .Subscribe(t => {
                    var gameState = t.Item1;
                    var multiplayerState = t.Item2;
                    Debug.Log($"GameState={gameState} MultiplayerState={multiplayerState}".ToColorYellow());

                    // Prepare fills the location details every time it arrives, but the window is
                    // opened and animated only when it is not already active.
                    if (gameState == EGameState.FindRoom && multiplayerState == EMultiplayerState.Prepare)
                    {
                        FillMatchingInfo();

                        this.View.HideOpponentIcon();

                        // Every time Prepare opens the window from hidden, a new pair of avatar
                        // and profile subscriptions is added, and they are held until destroy.
                        if (!View.isActiveAndEnabled)
                        {
                            
                            View.Show(null);
                            //SHOW PLAYERS AVATAR INDISE MARIX
                            this.DisposeAtDestroy(
                                    this.petAvatarModel.CurrentAvatar.Where(a => a != null).Subscribe(avatar => 
                                    {
                                        View.SetPlayerIcon(avatar.AvatarToCmsMap);
                                    })
                            );

                            //SHOW PLAYERS FB PROFILE TO THE LEFT
                            this.DisposeAtDestroy(
                                users.CurrentUser.Where(u => u != null)
                                    .Subscribe(currUser => {
                                        View.SetPlayerFbImage(currUser.UserPicUrl());
                                    }));


                            // Cancel becomes clickable only after the select animation finishes;
                            // FillMatchingInfo left it disabled.
                            this.View.PlaySelectAnimation(() => {
                                this.View.ShowOpponentSearchIcon();
                                this.View.SetOpponentName("Searching...");
                                this.View.SetCancelButtonInteractablity(true);
                            });
                        }

                    } else if (View.isActiveAndEnabled && gameState == EGameState.FindRoom && multiplayerState == EMultiplayerState.Matching)
                    {
                        // Once matching has started, both buttons are locked so the search can be
                        // neither cancelled nor restarted.
                        this.View.SetCancelButtonInteractablity(false);
                        this.View.SetPlayButtonInteractablity(false);


                    } else if (View.isActiveAndEnabled && gameState == EGameState.FindRoom && multiplayerState == EMultiplayerState.MatchingFinished)
                    {
                        // MatchingFinished locks the buttons and looks up the opponent's profile
                        // through the id stored on the multiplayer user.
                        this.View.SetPlayButtonInteractablity(false);
                        this.View.SetCancelButtonInteractablity(false);


                        //SHOW OPPONENT FB PROFILE TO THE RIGHT----
                        Assets.Scripts.WebApi.Models.SkUserProfile opponent = users.GetUserById(multiplayer.MyUser.OpponentId).Value;
         
                        this.View.SetOpponentName(opponent.FirstName);


                        //GIVE RANDOM AVATAR FOR OPPONENT
                        Debug.Log("++++++++++++++++++++++++++++++++++++++ GIVE RANDOM AVATAR FOR BOT");
                        // Only avatars whose unlockLevel is at or below the opponent's level are
                        // candidates.
                        Assets.Scripts.Models.PetSelection.PetAvatarInfo[] activeAvatarItems = petAvatarModel.AllAvatars.Value
                                    .Select(x => x).Where(x => x.unlockLevel <= opponent.Progress.UserLevel.Level).ToArray();

                        // The integer overload of Range excludes its upper bound, so with 4
                        // candidates it returns 0 to 3. The chosen id is written onto the profile
                        // object returned by GetUserById.
                        int random = UnityEngine.Random.Range(0, activeAvatarItems.Length);
                        opponent.ActiveAvatarItemId = activeAvatarItems[random].AvatarToCmsMap;

                        View.SetOpponentIcon(opponent.ActiveAvatarItemId);
                        // The search spinner is removed only when the opponent's picture callback
                        // runs.
                        View.SetOpponentFbImage(opponent.UserPicUrl(), () => {
                            View.HideOpponentSearchIcon();
                        });
                    } else if (View.isActiveAndEnabled && sessionModel.GameState.Value != EGameState.FindRoom)
                    {
                        // This branch checks sessionModel.GameState.Value instead of the paired
                        // value, and it hides the window whenever the session leaves FindRoom
                        // while the window is active.
                        this.View.HideOpponentIcon();
                        this.View.Hide();
                    }
                })
            );

            // Adding to OnPlayClicked attaches to the view's Play event through the accessor
            // above.
            this.OnPlayClicked += () => {
                this.View.PlayPlayButtonAnimation();
            };

            this.DisposeAtDestroy(
                Observable.EveryUpdate().Where(_ => UnityEngine.Input.GetKeyDown(KeyCode.Escape)).Subscribe(x => {
                    if (turialModel.CurrentStep.Value != TutorialModel.TutorialSteps.None) 
                        return;
                    
                    if (View.IsCancelBtnInteractable) // check is btn active 
                    {
                       this.View.InvokeOnCancelBtnClicked();
                    }
                })
            );
        }

        private void FillMatchingInfo()
        {
            // Only the first win-prize and entrance-fee entries are shown; if a list is empty,
            // that field keeps its previous view value.
            Assets.Scripts.WebApi.Models.Location currentLocation = this.multiplayer.LocationInfo.Value.Dto;

            this.View.SetLocationName(currentLocation.Name);


            Assets.Platform.WebApi.DTO.CountableItem winPrize = currentLocation.WinPrize.FirstOrDefault();
            if (winPrize != null)
                this.View.SetPrize((long)winPrize.Amount);


            Assets.Platform.WebApi.DTO.CountableItem fee = currentLocation.EntranceFee.FirstOrDefault();
            if (fee != null)
                this.View.SetEntransFee((long)fee.Amount);


            this.View.SetDescription(currentLocation.Hints);
            this.View.SetPlayerName("You");
            // A single space blanks the opponent name left from an earlier match.
            this.View.SetOpponentName(" ");

          
            this.View.SetLocationPosition(currentLocation.Position);
            this.View.SetPlayButtonInteractablity(true);
            this.View.SetCancelButtonInteractablity(false);
            
        }
    }
}
