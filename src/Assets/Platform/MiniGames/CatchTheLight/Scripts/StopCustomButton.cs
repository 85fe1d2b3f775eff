/*
 * CustomButton subtype for this game that adds an OnIddleSound method.
 */
using Assets.Platform.Common;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts {
public class StopCustomButton : CustomButton {
	public void OnIddleSound() {
		
	}
}
}
