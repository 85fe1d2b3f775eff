/*
 * Syncs a notification toggle with the user profile once the platform is ready, and can swap the
 * store's money-count label for another component type.
 */
using System;
using Assets.Platform.WebApi;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.StoreComponent.Scripts
{
    public class StoreHolder : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.Object moneyCountScript;

		[SerializeField]
		private Toggle notificationToggle;
        
		[Inject]
		private PlatformUserService userService;
        
		[Inject]
		private void SubscibeToPlatformReady(PlatformMain platform)
		{
			if (null == notificationToggle)
				return;
			
			platform.PlatformReady
				.Where(b => b)
				.Subscribe(isReady => {
					userService.GetProfile(profile => {
						notificationToggle.isOn = profile.IsNotificationsAllowed;
						notificationToggle.OnValueChangedAsObservable().Subscribe(b => {
							userService.SetNotificationSettings(b);
						});
					});

				});
		}

		private Store store;
		void Awake()
        {
			store = GetComponentInChildren<Store>(true);
			// The search includes inactive children. When both the label and moneyCountScript
			// exist, the label is destroyed and a component of the type named by
			// moneyCountScript's name is added to the same GameObject; that name must be one
			// Type.GetType can resolve.
			StoreMoneyCountLabel scrpt = store.GetComponentInChildren<StoreMoneyCountLabel>(true);
            if (scrpt != null && moneyCountScript != null)
            {
                var go = scrpt.gameObject;
                Debug.Log("Destroy old StoreMoneyCountLabel in " + go.name + " and add new one " + moneyCountScript.name);
                Destroy(scrpt);
                Type type = System.Type.GetType(moneyCountScript.name);
                go.AddComponent(type);
            }
        }
	}
}
