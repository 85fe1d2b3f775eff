/*
 * Info data type for the wheel game; it adds nothing to MiniGamesInfoData.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.MiniGames.DantesSpinWheel.scripts
{
public class DantesSpinWheelInfoData : MiniGamesInfoData
{
}
}
