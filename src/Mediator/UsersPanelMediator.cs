/*
 * Keeps a users panel view in step with multiplayer match state and passes the view's transforms,
 * foundations and win event to other code. BindModel must receive the MultiplayerModel and
 * PetAvatarModel before OnStart, because OnStart reads both without checking. OnStart pushes the
 * current scores, profiles, prize and end-game state into the view, then subscribes to score,
 * joker, winner, stuck, finish-timer, profile and card streams. Each subscription is handed to
 * DisposeAtDestroy, and OnDestroy hides the view.
 */
namespace Mediator
{
    using Model;
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using View;
    using System.Linq;
    using Assets.Platform.WebApi.DTO;
    using Assets.Scripts;
    using Assets.Scripts.View.Windows;
    using Assets.Scripts.Models.PetSelection;
    using UniRx;

    public class UsersPanelMediator : RuntimeMediator<UsersPanelView>
    {
        private MultiplayerModel multiplayer;
        private UsersModel users;
        private PetAvatarModel petAvatarModel;
        private SimpleSoundHelperKS soundHelper;

        public UsersPanelMediator(UsersPanelView view)
            : base(view)
        {
        }

        public UserRingPicHolder OpponentIcon { get { return View.OpponentIcon; } }



        public OpponentFoundationView[] OpponentFoundations { get { return View.opponentFoundations; } }

        public OpponentFoundationView[] MyFoundations { get { return View.myFoundations; } }

        /// <summary>
        /// The add and remove accessors forward each handler straight to the view's
        /// OnAnyWinPressed, so the mediator keeps no handler list of its own.
        /// </summary>
        public event UnityAction OnGoToWin
        {
            add { View.OnAnyWinPressed += value; }
            remove { View.OnAnyWinPressed -= value; }
        }

        public Transform MyProgressSlideHandle { get { return View.MyProgressSlideHandle; } }

        public Transform OponentProgressSlideHandle { get { return View.OponentProgressSlideHandle; } }

        public Transform MyLevelStar { get { return View.MeLevelStarTransform; } }
        public Transform MyIcon { get { return View.MyIcon.transform; } }

        /// <summary>
        /// Every model goes to the base, and only MultiplayerModel or PetAvatarModel instances are
        /// also kept in a field. Binding a second model of the same type replaces the first.
        /// </summary>
        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);
            if (model is MultiplayerModel)
            {
                multiplayer = model as MultiplayerModel;
            }

            if (model is PetAvatarModel)
            {
                petAvatarModel = model as PetAvatarModel;
            }
        }

        

        public void PlayPlayerFoundationUpdateAnimation(PetAvatarInfo.AvatarType avatarType)
        {
            View.PlayPlayerScoreOverlayVfx(avatarType);
        }

        public Vector3 BombBoosterSpawn()
        {
            return View.BombBoosterSpawn();
        }

        public override void OnStart()
        {
            base.OnStart();
            // When MyUser is null, OnStart subscribes to nothing and never shows the view.
            IMultiplayerUserProvider me = multiplayer.MyUser;
            soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>(); 

            if (me != null)
            {
                DisposeAtDestroy(me.Desk.ScoreObserver.Subscribe(score =>
                {
                    View.SetMyScore(score, me.Desk.ScoreCapacity);

                     // The stateChangeAnimationPlayed flags make the happy/sad swap run once per
                     // lead change. For example, at 10 against 8 my flag is set and the opponent's
                     // is cleared, so a later update to 12 does nothing. Once the opponent
                     // overtakes, their handler flips both flags. A tie triggers neither branch.
                     if (score > me.OpponentFoundations.ScoreObserver.Value && !View.MyIcon.stateChangeAnimationPlayed)
                    {
                        View.UpdatePlayerUserPic(petAvatarModel.CurrentAvatar.Value.AvatarToCmsMap, PetAvatarInfo.AvatarState.Happy);
                        View.UpdateOpponentUserPic(users.GetUserById(multiplayer.MyUser.OpponentId).Value.ActiveAvatarItemId, PetAvatarInfo.AvatarState.Sad);
                        soundHelper.PlayPlayerLead();
                        OpponentIcon.stateChangeAnimationPlayed = false;
                        View.MyIcon.stateChangeAnimationPlayed = true;
                    }
                }));

                // The subscription is kept in a local variable so the winner handler can dispose
                // it early.
                IDisposable opponentScoreObserver = me.OpponentFoundations.ScoreObserver.Subscribe(score =>
                {
                    View.SetOpponentScore(score, me.Desk.ScoreCapacity);
                    
                    if (score > me.Desk.ScoreObserver.Value && !View.OpponentIcon.stateChangeAnimationPlayed)
                    {
                        View.UpdateOpponentUserPic(users.GetUserById(multiplayer.MyUser.OpponentId).Value.ActiveAvatarItemId, PetAvatarInfo.AvatarState.Happy);
                        View.UpdatePlayerUserPic(petAvatarModel.CurrentAvatar.Value.AvatarToCmsMap, PetAvatarInfo.AvatarState.Sad);
                        soundHelper.PlayOpponentLead();
                        OpponentIcon.stateChangeAnimationPlayed = true;
                        View.MyIcon.stateChangeAnimationPlayed = false;
                    }
                });

                DisposeAtDestroy(opponentScoreObserver);

                // Scores are written once from the current values so the bars are correct before
                // any stream emits.
                View.SetMyScore(me.Desk.ScoreObserver.Value, me.Desk.ScoreCapacity);
                View.SetOpponentScore(me.OpponentFoundations.ScoreObserver.Value, me.Desk.ScoreCapacity);

                if (me != null)
                {
                    DisposeAtDestroy(me.OpponentFoundations.JokerObserver.Subscribe(t=>
                    {
                        View.PlayOpponentJokerAnimated();
                    }));
                }

                // Both lead flags are cleared. The winner's bar is filled to capacity, so with a
                // capacity of 100 the call is SetX(100, 100).
                DisposeAtDestroy(multiplayer.WinnerObserver.Subscribe((userId => 
                {
                    OpponentIcon.stateChangeAnimationPlayed = false;
                    View.MyIcon.stateChangeAnimationPlayed = false;
                    if (userId == me.UserId)
                    {
                        View.SetMyScore(me.Desk.ScoreCapacity, me.Desk.ScoreCapacity);
                    }
                    else
                    {
                        // Disposing the opponent score subscription stops later opponent updates
                        // from overwriting the full bar. It also stops them from changing the
                        // avatars.
                        if(opponentScoreObserver != null)
                            opponentScoreObserver.Dispose();
                        View.SetOpponentScore(me.Desk.ScoreCapacity, me.Desk.ScoreCapacity);
                    }
                })));

                View.EndGamePanelVisible = !string.IsNullOrEmpty(multiplayer.UserStuckObserver.Value);


                View.EndGameTimerVisible = false;

                // Only a stuck event for my own user id opens the end-game panel.
                DisposeAtDestroy(multiplayer.UserStuckObserver
                    .Where(u => u == me.UserId)
                    .Subscribe(OnCurrentRoomOnUserStuckEvent));

                // Only another user's finish-timer start opens the panel and starts the countdown.
                DisposeAtDestroy(multiplayer.UserStartFinishTimerObserver
                    .Where(u => u != me.UserId)
                    .Subscribe(OnCurrentRoomOnUserStartFinishTimeEvent));

                if (multiplayer.GameFinishObserver.Value == me.OpponentId)
                {
                    View.EndGamePanelVisible = true;
                }
                else if (multiplayer.GameFinishObserver.Value == me.UserId)
                {
                    View.EndGamePanelVisible = true;
                    View.StartOpponentTaimer(multiplayer.FinishTimeObserver.Value);
                }
                else
                {
                    View.EndGamePanelVisible = false;
                }

                // Only the first win prize is shown, cast to long. With no prizes, the view's
                // prize is left unchanged.
                var prize = multiplayer.LocationInfo.Value.Dto.WinPrize.FirstOrDefault();

                if (prize != null)
                {
                    View.SetPrize((long)prize.Amount);
                }

                View.Show();
                // My info is written from the current profile value first, and then updated on
                // each change through the subscription below.
                var mySkUserProfile = users.GetUserById(me.UserId).Value;
                View.UpdateMyInfo(mySkUserProfile.Progress.UserLevel.Level, mySkUserProfile.Progress.UserLevel.Xp, mySkUserProfile.FirstName);
                DisposeAtDestroy(users.GetUserById(me.UserId).Subscribe(u=> View.UpdateMyInfo(u.Progress.UserLevel.Level, u.Progress.UserLevel.Xp, u.FirstName)));
                DisposeAtDestroy(users.GetUserById(me.OpponentId).Subscribe(u => View.UpdateOpponentInfo(u.Progress.UserLevel.Level, u.Progress.UserLevel.Xp, u.FirstName)));

                // A surprise card on my own desk switches my avatar to happy. It does not touch
                // the lead flags, so the next lead change still swaps the avatars.
                DisposeAtDestroy(
                    me.Desk.CardUpdateObserver.Where(c=> c.runtimeCardInfo.IsSurprize).Subscribe(command =>
                    {
                        View.UpdatePlayerUserPic(petAvatarModel.CurrentAvatar.Value.AvatarToCmsMap, PetAvatarInfo.AvatarState.Happy);
                    })
                );
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            View.Hide();
            
        }

        /// <summary>
        /// The user id argument is ignored because the Where filter in OnStart has already selected
        /// the event.
        /// </summary>
        private void OnCurrentRoomOnUserStartFinishTimeEvent(string u)
        {
            View.EndGamePanelVisible = true;
            View.StartOpponentTaimer(multiplayer.FinishTimeObserver.Value);
        }

        private void OnCurrentRoomOnUserStuckEvent(string u)
        {
            View.EndGamePanelVisible = true;
        }

        public void ShowEndGAmeButton()
        {
            View.EndGamePanelVisible = true;
        }

        /// <summary>
        /// A getter is passed instead of a string, so the view reads the timer text itself whenever
        /// it needs it.
        /// </summary>
        public void StartStuckTimer(Func<string> timerTextGetter)
        {
            View.TimerPanelHolder.SetTimerText(timerTextGetter);
        }

        public void ResetTimerPanel()
        {
            View.TimerPanelHolder.ResetState();
        }

        public void UpdateBotInfo(string botName, int botStrength)
        {
            View.UpdateBotInfo(botName , botStrength);
        }
    }
}
