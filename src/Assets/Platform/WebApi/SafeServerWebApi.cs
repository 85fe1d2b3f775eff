/*
 * These protected wrappers are marked obsolete, and each forwards its arguments unchanged to the
 * matching Request or RequestAuth overload inherited from ServerWebApi, adding no handling of its
 * own.
 */
using System;
using Assets.Platform.WebApi.Core;

namespace Assets.Platform.WebApi
{
    [Obsolete("Not use anymore")]
    public abstract class SafeServerWebApi : ServerWebApi
    {    
        /// <summary>
        /// errorCallBack defaults to null in every wrapper and is handed on unchanged.
        /// </summary>
        [Obsolete("Not use anymore")]
        protected void SafeRequest<TResponce>(string action, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            Request(action, callBack, errorCallBack);
        }

        [Obsolete("Not use anymore")]
        protected void SafeRequest<TResponce, TReqest>(string action, TReqest reqestObj, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            Request(action, reqestObj, callBack, errorCallBack);
        }
        
        [Obsolete("Not use anymore")]
        protected void SafeRequestAuth(string action, Action callBack = null, Action<string> errorCallBack = null)
        {
            RequestAuth(action, callBack, errorCallBack);
        }

        /// <summary>
        /// This is the only overload without a callback parameter; it passes an empty lambda, so
        /// RequestAuth gets a callback that does nothing.
        /// </summary>
        [Obsolete("Not use anymore")]
        protected void SafeRequestAuth<TReqest>(string action, TReqest reqestObj, Action<string> errorCallBack = null)
        {
            RequestAuth(action, reqestObj, () => { }, errorCallBack);
        }        
        
        [Obsolete("Not use anymore")]
        protected void SafeRequestAuth<TResponce>(string action, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            RequestAuth(action, callBack, errorCallBack);
        }

        /// <summary>
        /// This overload and the one below differ only in the callback: one receives a typed
        /// response, the other receives nothing.
        /// </summary>
        [Obsolete("Not use anymore")]
        protected void SafeRequestAuth<TResponce, TReqest>(string action, TReqest reqestObj, Action<TResponce> callBack, Action<string> errorCallBack = null)
        {
            RequestAuth(action, reqestObj, callBack, errorCallBack);
        }

        [Obsolete("Not use anymore")]
        protected void SafeRequestAuth<TReqest>(string action, TReqest reqestObj, Action callBack, Action<string> errorCallBack = null)
        {
            RequestAuth(action, reqestObj, callBack, errorCallBack);
        }
    }
}
