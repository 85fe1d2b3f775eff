/*
 * Drives the in-match header for both players. It routes score, level, name, avatar and picture
 * updates to the matching UserInfoView and plays particles when an avatar turns Happy. It also
 * shows the prize and bot text and runs an end-game countdown coroutine that updates a text and a
 * slider. Icons, slider handles and a timer holder are exposed so other code can aim effects at
 * them. The win event spreads one listener across every end-game button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Platform.Common;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.View.Windows;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace View
{
    public class UsersPanelView : ViewBase
    {
        /// <summary>
        /// Adding or removing goes to each button's onClick in turn, so detaching needs the same
        /// delegate instance that was added. An empty button array leaves the handler attached
        /// nowhere.
        /// </summary>
        public event UnityAction OnAnyWinPressed {
            add 
            {
                foreach (var button in endGameButtons)
                {
                    button.onClick.AddListener(value);
                }    
            }
            remove
            {
                foreach (var button in endGameButtons)
                {
                    button.onClick.RemoveListener(value);
                }    
            }
        }

        public UserRingPicHolder OpponentIcon => opponentInfo.iconRect;
        public UserRingPicHolder MyIcon => myInfo.iconRect;
        
        public TimePanelHolder TimerPanelHolder => timerPanelHolder;

        /// <summary>
        /// Returns the world origin when no spawn point is assigned, rather than failing.
        /// </summary>
        public Vector3 BombBoosterSpawn()
        {
            return myInfo.bombBoosterSpawn != null ? myInfo.bombBoosterSpawn.position : Vector3.zero;
        }

        public Transform MyProgressSlideHandle => myInfo.sliderHandle;
        public Transform OponentProgressSlideHandle => opponentInfo.sliderHandle;
        public Transform MeLevelStarTransform => myInfo.levelStarTransform;

        /// <summary>
        /// Write-only, and it drives _timePanelHolder, not the timerPanelHolder exposed by
        /// TimerPanelHolder.
        /// </summary>
        public bool EndGamePanelVisible
        {
            set { _timePanelHolder.SetPanelVisibility(value); }
        }

        public bool EndGameTimerVisible
        {
            set { endGameSlider.gameObject.SetActive(value); }
        }
        
        /// <summary>
        /// Stops the joker clip whenever the panel is enabled, so it starts stopped until
        /// PlayOpponentJokerAnimated plays it.
        /// </summary>
        private void OnEnable()
        {
            if (_oponentJoker != null)
            {
                _oponentJoker.Stop();
            }
        }

        /// <summary>
        /// The end point passed on is the world position of the player's score-slider handle.
        /// </summary>
        public void PlayPlayerScoreOverlayVfx(PetAvatarInfo.AvatarType avatarType)
        {
            var parentWidth = myInfo.sliderHandle;
            playerScoreOverlay.StartAnimation(parentWidth.position, avatarType);
        }

        /// <summary>
        /// A missing avatar ring returns before the particles too. Only the Happy state fires the
        /// player particles.
        /// </summary>
        public void UpdatePlayerUserPic(string userpicId, PetAvatarInfo.AvatarState avatarState = PetAvatarInfo.AvatarState.Normal)
        {
            if(myInfo.iconRect == null) {
                return;
            }
            myInfo.iconRect.UpdateUserRingImage(userpicId, avatarState);
            if (avatarState == PetAvatarInfo.AvatarState.Happy)
            {
                gamePlayScoreParticlesHolder.ShotPlayerParticles();
            }
        }
        
        public void UpdateOpponentUserPic(string userpicId, PetAvatarInfo.AvatarState avatarState = PetAvatarInfo.AvatarState.Normal)
        {
            if(opponentInfo.iconRect == null) {
                return;
            }
            opponentInfo.iconRect.UpdateUserRingImage(userpicId, avatarState);
            if(avatarState == PetAvatarInfo.AvatarState.Happy)
            {
                gamePlayScoreParticlesHolder.ShotOpponentParticles();
            }
        }

        public void UpdatePlayerFbPic(string url)
        {
            if (myInfo.fbIcon == null)
            {
                return;
            }
            myInfo.fbIcon.SetUrl(url, null);
        }

        public void UpdateOpponentFbPic(string url)
        {
            if (opponentInfo.fbIcon == null)
            {
                return;
            }
            opponentInfo.fbIcon.SetUrl(url, null);
        }

        public void SetPrize(long value)
        {
            prize.text = TextTools.LongToStr(value, false);
        }

        /// <summary>
        /// The text shows the rounded count. A capacity of 0 becomes 1 to avoid dividing by zero,
        /// so the slider then receives the count itself. For example, 30 of 120 sets the slider to
        /// 0.25.
        /// </summary>
        public void SetMyScore(float count, float capacity)
        {
            myInfo.scoreText.text =
                string.Format(
                    "{0}",
                    Mathf.Round(count)
                    );
            
            if (capacity == 0)
                capacity = 1;
            
            myInfo.userScoreSlider.value = count * 1.0f / capacity;
        }

        public void SetOpponentScore(float count, float capacity)
        {
            opponentInfo.scoreText.text =
                string.Format("{0}", Mathf.Round(count));
            
            if (capacity == 0)
                capacity = 1;
            
            opponentInfo.userScoreSlider.value = count * 1.0f / capacity;
        }

        /// <summary>
        /// StartCoroutine cannot run on an inactive object, hence the early return. timeFinish must
        /// be UTC, since it is compared with UtcNow. The whole duration in milliseconds becomes the
        /// slider's denominator. A finish time already past skips the loop and shows "0:00".
        /// </summary>
        public void StartOpponentTaimer(DateTime timeFinish)
        {
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			endGameSlider.gameObject.SetActive(true);
			var totalSeconds = (long)(timeFinish - DateTime.UtcNow).TotalMilliseconds;
			StartCoroutine(UpdateTimerJob(timeFinish, totalSeconds));
		}

        System.Collections.IEnumerator UpdateTimerJob(DateTime timeFinish, long totalSeconds)
        {
            while (DateTime.UtcNow < timeFinish)
            {
                // Adding one second rounds the remaining time up. For example, 65.4 s left gives
                // 66, which shows as "1:06". The slider falls from 1 toward 0 as remaining
                // milliseconds shrink against the total.
                var sec = (int)(timeFinish - DateTime.UtcNow).TotalSeconds + 1;
                var min = sec / 60;
                sec %= 60;
                opponentTimer.text = string.Format("{0}:{1:D2}", min, sec);
                endGameSlider.value = (float) ((timeFinish - DateTime.UtcNow).TotalMilliseconds / totalSeconds);
                yield return new WaitForEndOfFrame();
            }
            opponentTimer.text = "0:00";
        }

        public OpponentFoundationView[] opponentFoundations;
        public OpponentFoundationView[] myFoundations;
        
        [SerializeField]
        private UserInfoView myInfo;

        [SerializeField]
        private UserInfoView opponentInfo;

        [SerializeField]
        private TimePanelHolder _timePanelHolder;

        [SerializeField]
        private Text opponentTimer;

        [SerializeField]
        private UnityEngine.UI.Button[] endGameButtons;
        
        [SerializeField] 
        private Text prize;
        
        
        [SerializeField]
        private Slider endGameSlider;
        
        [SerializeField]
        private GamePlayScoreParticlesHolder gamePlayScoreParticlesHolder;

        [SerializeField]
        private Text BotNameText;

        [SerializeField]
        private Text BotStrengthText;

        [SerializeField]
        private ScoreOverlayFxView playerScoreOverlay;

        [SerializeField]
        private TimePanelHolder timerPanelHolder;

        [SerializeField]
        private Animation _oponentJoker;

        public void UpdateMyInfo(int level, long xp, string userName)
        {
            UpdateInfo(myInfo, level, xp, userName);
        }

        void UpdateInfo(UserInfoView info, int level, long xp, string userName)
        {
            info.levelText.SetTextSafe(level.ToString());
            info.userNameText.text = userName;
        }

        public void UpdateOpponentInfo(int level, long xp, string userName)
        {
            UpdateInfo(opponentInfo, level, xp, userName);
        }

        /// <summary>
        /// A null or empty bot name is shown as it is, and any other name is prefixed. A strength
        /// of -1 clears the strength text.
        /// </summary>
        public void UpdateBotInfo(string botName, int botStrength)
        {
            BotNameText.text =
                string.IsNullOrEmpty(botName) ? botName : "BOT Name = " + botName;

            BotStrengthText.text =
                botStrength == -1 ? string.Empty : "BOT Strength = " + botStrength.ToString();
        }

        /// <summary>
        /// The joker animation is optional, so a missing one is skipped.
        /// </summary>
        public void PlayOpponentJokerAnimated()
        {
            if (_oponentJoker != null)
            {
                _oponentJoker.Play();
            }
        }
    }
}
