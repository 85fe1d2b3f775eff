/*
 * Holds the references for one player's panel: score and level texts, name, avatar ring, score
 * slider and its handle, booster and star anchors, and picture icon. UsersPanelView reads them for
 * both players.
 */
using Assets.Scripts.View.Windows;
using Assets.Platform.PlayerStats.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace View
{
    public class UserInfoView : ViewBase
    {
        public Text scoreText;
        public UserRingPicHolder iconRect;
        public Text levelText;
        public Text userNameText;
        public Slider userScoreSlider;
        public Transform sliderHandle;
        public Transform bombBoosterSpawn;
        public Transform levelStarTransform;
        public PlayerFbIcon fbIcon;
    }
}
