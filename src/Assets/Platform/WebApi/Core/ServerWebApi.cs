/*
 * Base class for API clients. It takes HttpProxy from the DI container, builds each URL from the
 * configured ApiUrl plus an action, and sends GET or POST requests, serializing POST objects to
 * UTF-8 JSON. The Auth variants pass AuthData.AuthHeaders, which HttpProxy extends in place with
 * client headers. The other variants fall back to the shared default JSON headers. Observable
 * variants return the proxy's subject, while the obsolete callback variants subscribe themselves
 * and pass errors on as strings.
 */
using Assets.Platform.WebApi.DTO;
using Newtonsoft.Json;
using System;
using System.Text;
using UniRx;

namespace Assets.Platform.WebApi.Core
{
    public abstract class ServerWebApi
    {

        protected HttpProxy httpProxy;

        protected ServerWebApi()
        {
            // Resolved in the constructor, so the container must be set up before any derived
            // client is created.
            httpProxy = PlatformInstaller.DiContainer.Resolve<HttpProxy>();
        }

        /// <summary>
        /// Plain concatenation with no separator, so an ApiUrl ending in "/api/" plus action
        /// "users" gives a URL ending "/api/users". WebApiConfig.Instance is read on every call, so
        /// switching environment affects later requests.
        /// </summary>
        protected virtual string GetUrl(string action)
        {
            return WebApiConfig.Instance.ApiUrl + action;
        }

        #region GET
        [Obsolete("Not use anymore")]
        protected void Request<TResponce>(string action, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            httpProxy.Get<TResponce>(GetUrl(action))
            .Subscribe(callBack
            , exc => {
                errorCallBack?.Invoke(exc.ToString());
            });
        }

        /// <summary>
        /// The request starts when this method is called, not when its result is subscribed to.
        /// </summary>
        protected IObservable<TResponce> RequestObservable<TResponce>(string action)
        {
            return httpProxy.Get<TResponce>(GetUrl(action));
        }

        [Obsolete("Not use anymore")]
        protected void RequestAuth<TResponce>(string action, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            httpProxy.Get<TResponce>(GetUrl(action), AuthData.AuthHeaders)
            .Subscribe(callBack,
            err => { errorCallBack?.Invoke(err.ToString()); });
        }

        protected IObservable<TResponce> RequestAuthObservable<TResponce>(string action)
        {
            return httpProxy.Get<TResponce>(GetUrl(action), AuthData.AuthHeaders);
        }

        [Obsolete("Not use anymore")]
        protected void RequestAuth(string action, Action callBack = null, Action<string> errorCallBack = null)
        {
            httpProxy.Get(GetUrl(action), AuthData.AuthHeaders)
            .Subscribe(
            unit => { callBack?.Invoke(); },
            err => { errorCallBack?.Invoke(err.ToString()); }
            );
        }

        protected IObservable<Unit> RequestAuthObservable(string action)
        {
            return httpProxy.Get(GetUrl(action), AuthData.AuthHeaders);
        }

        #endregion

        #region POST
        [Obsolete("Not use anymore")]
        protected void Request<TResponce, TReqest>(string action, TReqest reqestObj, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            string json = JsonConvert.SerializeObject(reqestObj);

            httpProxy.Post<TResponce>(GetUrl(action), Encoding.UTF8.GetBytes(json))
            .Subscribe(callBack
            , exc => {
                errorCallBack?.Invoke(exc.ToString());
            });
        }

        /// <summary>
        /// Posts without auth headers, so the shared default JSON headers are used.
        /// </summary>
        protected IObservable<TResponce> RequestObservable<TResponce, TReqest>(string action, TReqest reqestObj, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            string json = JsonConvert.SerializeObject(reqestObj);

            return httpProxy.Post<TResponce>(GetUrl(action), Encoding.UTF8.GetBytes(json));
        }

        [Obsolete("Not use anymore")]
        protected void RequestAuth<TResponce, TReqest>(string action, TReqest reqestObj, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            string json = JsonConvert.SerializeObject(reqestObj);

            httpProxy.Post<TResponce>(GetUrl(action),  Encoding.UTF8.GetBytes(json), AuthData.AuthHeaders)
            .Subscribe(callBack
            , exc => {
                errorCallBack?.Invoke(exc.ToString());
            });
        }

        /// <summary>
        /// Serializes reqestObj with default Newtonsoft settings and posts it with the auth
        /// headers.
        /// </summary>
        protected IObservable<TResponce> RequestAuthObservable<TResponce, TReqest>(string action, TReqest reqestObj)
        {
            string json = JsonConvert.SerializeObject(reqestObj);
            var observable = httpProxy.Post<TResponce>(GetUrl(action), Encoding.UTF8.GetBytes(json), AuthData.AuthHeaders);
            return observable;
        }

        [Obsolete("Not use anymore")]
        protected void RequestAuth<TReqest>(string action, TReqest reqestObj, Action callback = null, Action<string> errorCallBack = null)
        {
            string json = JsonConvert.SerializeObject(reqestObj);

            httpProxy.Post(GetUrl(action), Encoding.UTF8.GetBytes(json), AuthData.AuthHeaders)
                .Subscribe(u =>
                {
                    callback?.Invoke();
                },
                exc => { errorCallBack?.Invoke(exc.ToString()); }
                );
        }

        /// <summary>
        /// Yields Unit, so the response body is never read.
        /// </summary>
        protected IObservable<Unit> RequestAuthObservable<TReqest>(string action, TReqest reqestObj, Action callback = null, Action<string> errorCallBack = null)
        {
            string json = JsonConvert.SerializeObject(reqestObj);
            var observable = httpProxy.Post(GetUrl(action), Encoding.UTF8.GetBytes(json), AuthData.AuthHeaders);
            return observable;
        }
        #endregion
    }
}
