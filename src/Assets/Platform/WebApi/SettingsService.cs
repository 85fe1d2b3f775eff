/*
 * Asks the settings/get endpoint for game settings through ServerWebApi's authenticated request,
 * passing on the caller's callback typed by T.
 */
namespace Assets.Platform.WebApi
{
    using System;
    using System.Linq.Expressions;

    using Newtonsoft.Json;

    using UnityEngine;

    using Assets.Platform.WebApi.Core;
    using Assets.Platform.WebApi.DTO;

    public class SettingsService : ServerWebApi
    {
        public void GetGameSettings<T>(Action<T> callback)
        {
            const string path = "settings/get";
            RequestAuth(path, callBack: callback);
        }
    }
}
