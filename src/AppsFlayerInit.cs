/*
 * Starts AppsFlyer after each login that reports true. Start resolves the user and auth services
 * from their DI containers, waits on LoginObservable, and fetches the profile. With that profile
 * it configures AppsFlyer and calls init.
 */
using System;
using System.Linq;
using Assets.Scripts.WebApi.Models;
using Controller;
using UniRx;
using UnityEngine;

public class AppsFlayerInit:MonoBehaviour
{
    private SkUserService _userService;
    private Assets.Platform.WebApi.AuthService _authService;

    private void Start()
    {

        _userService = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SkUserService>();
        _authService = Assets.Platform.PlatformInstaller.DiContainer.Resolve<Assets.Platform.WebApi.AuthService>();

        _authService.LoginObservable.Where(x => x) //wait
            .SelectMany(_ => _userService.GetProfileObservable()) //get profile
            .Subscribe(user =>
            {
                // Turns Unity logging on for the whole app so the start message below is printed
                // even if logging was off.
                Debug.unityLogger.logEnabled = true;
                Debug.Log("++++++++++++++  APPSFLAYER STARTING  +++++++++++++++++++");
                AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
                // Ties AppsFlyer events to the game account through the profile's UserId.
                AppsFlyer.setCustomerUserID(user.UserId);
                AppsFlyer.setIsDebug(true);
                AppsFlyer.setAppID("YOUR_APP_ID");
                AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
            });

    }
}
