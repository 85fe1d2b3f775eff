/*
 * Gives the win/lose popup its own CustomButton subtype with no added behavior.
 */
using Assets.Platform.Common;

namespace Assets.Platform.MiniGames.WinLosePopup.Scripts
{
  public class MiniGamesWinLoseCustomButton : CustomButton
  {
  }
}
