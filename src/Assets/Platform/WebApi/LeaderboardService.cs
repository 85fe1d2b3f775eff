/*
 * Fetches leaderboards with auth, either all of them through a callback or those for one location
 * as an observable.
 */
using System;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using System.Collections.Generic;
using UniRx;

namespace Assets.Platform.WebApi
{
    public class LeaderboardService : ServerWebApi
    {
        public void GetAll(System.Action<List<LeaderboardViewModel>> callback)
        {
            RequestAuth("leaderboards/GetAll", callBack: callback);
        }

        public IObservable<List<LeaderboardViewModel>> GetByLocationIdObservable(string locationId)
        {
            // The id is joined to the path as given: id 12 requests
            // "leaderboards/GetByLocationId/12".
            return RequestAuthObservable<List<LeaderboardViewModel>>("leaderboards/GetByLocationId/"+locationId);
        }
    }
}
