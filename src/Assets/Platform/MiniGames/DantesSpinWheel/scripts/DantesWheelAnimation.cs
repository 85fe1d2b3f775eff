/*
 * Wheel animation component for this game; all its behaviour comes from WheelAnimation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.MiniGames.DantesSpinWheel.scripts
{
public class DantesWheelAnimation : WheelAnimation
{
}
}
