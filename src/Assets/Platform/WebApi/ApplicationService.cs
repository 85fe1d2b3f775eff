/*
 * Fetches application settings through an authorized request and caches the first reply, and
 * checks for updates through a plain request that is never cached.
 */
using System;
using Assets.Platform.Common;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;

namespace Assets.Platform.WebApi
{
    public class ApplicationService : ServerWebApi
    {
        private ApplicationSettings _settings;

        public void GetSettings(Action<ApplicationSettings> callback)
        {
            // Calls made before the first reply arrives each send their own request; whichever
            // reply arrives last stays cached.
            if (_settings == null)
            {
                RequestAuth<ApplicationSettings>("application/settings",
                    x =>
                    {
                        _settings = x;
                        callback(x);
                    });
                return;
            }

            callback(_settings);
        }

        public void CheckForUpdates(Action<UpdateInfoViewModel> callback) => 
            Request<UpdateInfoViewModel>("application/CheckForUpdates", x => callback(x));
    }
}
