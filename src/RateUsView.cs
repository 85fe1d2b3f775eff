/*
 * Rate prompt window: Show(onYes, onNo) opens the window and rebinds both buttons, and each button
 * hides the window before running its callback, with Yes first opening a store URL picked by
 * platform (the iOS link on iPhone players, otherwise the Android link).
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using View;

public class RateUsView : WindowBase {
	[SerializeField]
	Button YesButton;
	[SerializeField]
	Button NoButton;

	string _androidLink = "market://details?id=YOUR_ANDROID_APP_ID";
	string _iosLink = "itms-apps://itunes.apple.com/app/idYOUR_IOS_APP_ID";
	
	public void Show(Action onYes, Action onNo) {
		Show();
		// Clearing old listeners first keeps repeated Show calls from stacking handlers, so each
		// click runs only the callbacks from the latest call.
		YesButton.onClick.RemoveAllListeners();
		NoButton.onClick.RemoveAllListeners();
		YesButton.onClick.AddListener(() => {
			Hide();
			Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? _iosLink : _androidLink);
			if (onYes !=null) {
				onYes();
			}
		});
		NoButton.onClick.AddListener(() => {
			Hide();
			if (onNo != null) {
				onNo();
			}
		});
	}
}
