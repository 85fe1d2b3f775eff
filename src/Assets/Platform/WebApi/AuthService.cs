/*
 * Logs the client into the game server and publishes success through LoginObservable. Login first
 * resolves the device IP, which is cached after one successful fetch. It then builds a
 * LoginRequest from the stored guest token, any current Facebook token and device details, and
 * posts it to auth/login. If the server asks for a fresh Facebook token, the Facebook session is
 * logged out and back in and Login runs again from the start. Otherwise the returned tokens are
 * stored in AuthData and the login property is set to true.
 */
using System;
using System.Linq;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts;
using Facebook.Unity;
using UniRx;
using Debug = UnityEngine.Debug;

namespace Assets.Platform.WebApi
{
    public class AuthService : ServerWebApi
    {
        private string _ip;
        
        /// <summary>
        /// Starts false and is only ever set to true here; SetValueAndForceNotify makes every
        /// successful login notify subscribers, even when the value is already true.
        /// </summary>
        private readonly ReactiveProperty<bool> _loginProperty = new BoolReactiveProperty();
        private IObservable<bool> _loginObservable;

        private void Login(LoginRequest loginData, Action<LoginResopnce> callback)
        {
            Request<LoginResopnce, LoginRequest>("auth/login", loginData, callback);
        }
        
        public void FacebookLogout(Action callback = null) => RequestAuth("auth/FacebookLogout", callBack: callback);
        
        /// <summary>
        /// Created on first read; AsObservable exposes the stream without letting callers set the
        /// value.
        /// </summary>
        public IObservable<bool> LoginObservable => _loginObservable ?? (_loginObservable = _loginProperty.AsObservable());

        public void Login()
        {
            GetIp(ip =>
                  {
                      var model = new LoginRequest
                                  {
                                      GuestToken = AuthData.GuestToken,
                                      FbAccessToken = AccessToken.CurrentAccessToken == null
                                          ? null
                                          : AccessToken.CurrentAccessToken.TokenString,
                                      DeviceInfo = new DeviceInfo
                                                   {
                                                       DeviceModel = UnityEngine.SystemInfo.deviceModel,
                                                       OperatingSystem = UnityEngine.SystemInfo.operatingSystem,
                                                       DeviceIdentifier = UnityEngine.SystemInfo.deviceUniqueIdentifier,
                                                       DeviceType = GetDeviceType().ToString(),
                                                       IPAddress = ip
                                                   }
                                  };
                      Login(model, auth =>
                                   {
                                       // This branch stores no tokens and does not notify; the
                                       // retried Login started below does both once it succeeds.
                                       if (auth.UpdateFbToken)
                                       {
                                           Debug.Log("[AuthService] NEED UPDATE FB ACCESS TOKEN!".ToColorYellow());
                                           FB.LogOut();
                                           // Polls every frame and fires once, on the first frame
                                           // where FB.IsLoggedIn is false, so the new Facebook
                                           // login starts only after the logout has taken effect.
                                           Observable.EveryUpdate().Where(x => !FB.IsLoggedIn).First().Subscribe(_ =>
                                                                                                                 {
                                                                                                                     Debug.Log("[AuthService] FB LogOut! FB.IsLoggedIn=" + FB.IsLoggedIn);

                                                                                                                     var permissions = FaceBook.FbPermissions.Select(i => i.ToString()).ToList();
                                                                                                                     
                                                                                                                     FB.LogInWithReadPermissions(permissions, r =>
                                                                                                                                                              {
                                                                                                                                                                  Debug.Log("[AuthService] FB LogInWithReadPermissions callback FB.IsLoggedIn=" + FB.IsLoggedIn);
                                                                                                                                                                  // Runs the whole login again whatever the result in
                                                                                                                                                                  // r, sending the new Facebook token if one was
                                                                                                                                                                  // granted.
                                                                                                                                                                  Login();
                                                                                                                                                              });
                                                                                                                 });
                                           return;
                                       }

                                       AuthData.GuestToken = auth.GuestToken;
                                       // The AccessToken setter also rebuilds
                                       // AuthData.AuthHeaders, so later authorized requests carry
                                       // this token.
                                       AuthData.AccessToken = auth.AccessToken;

                                       _loginProperty.SetValueAndForceNotify(true);
                                   });
                  });
        }

        private void GetIp(Action<string> action)
        {
            // Only a successful fetch is cached, so after an error the next login asks for the IP
            // again.
            if (!string.IsNullOrEmpty(_ip))
            {
                action(_ip);
                return;
            }
            
            // On failure the callback still runs, with the text "Can't receive IP." followed by
            // the error message, and Login sends that text as IPAddress.
            httpProxy.Get<string>(WebApiConfig.Instance.IpUrl).Subscribe(ip =>
                                                                          {
                                                                              _ip = ip;
                                                                              action(_ip);
                                                                          },
                                                                          err => action("Can't receive IP. " + err.Message));

                                                                        
        }

        /// <summary>
        /// Physical size in inches is pixels divided by dpi. For example, 1920x1200 at 240 dpi
        /// gives 8x5 inches, a diagonal of about 9.4, which counts as large. Android splits into
        /// tablet and phone; everything else into iPad and iPhone.
        /// </summary>
        private DeviceTypeBi GetDeviceType()
        {
            // Unity reports Screen.dpi as 0 when it cannot determine it; the dpi > 96 test then
            // fails, so such devices are classed as phones.
            float screenDimX = UnityEngine.Screen.width / UnityEngine.Screen.dpi;
            float screenDimY = UnityEngine.Screen.height / UnityEngine.Screen.dpi;
            float screenSize = new UnityEngine.Vector2(screenDimX, screenDimY).magnitude;
            // The OS is recognised only from the SystemInfo.operatingSystem text; any non-Android
            // system, including desktop editors, falls to the iPad/iPhone branch.
            if (UnityEngine.SystemInfo.operatingSystem.Contains("Android"))
            {
                return UnityEngine.Screen.dpi > 96 && screenSize > 7 ? DeviceTypeBi.AndroidTablet : DeviceTypeBi.Android;
            }
            return UnityEngine.Screen.dpi > 96 && screenSize > 7 ? DeviceTypeBi.iPad : DeviceTypeBi.iPhone;
        }
    }
}
