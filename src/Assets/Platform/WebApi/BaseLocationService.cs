/*
 * Generic base for location services: both methods call the same authorized locations/GetLocations
 * endpoint, one delivering the list to a callback and one as an observable, typed as the
 * subclass's location type.
 */
using System;
using System.Collections.Generic;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using UniRx;
using Debug = UnityEngine.Debug;

namespace Assets.Platform.WebApi
{
    public abstract class BaseLocationService<TLocation> : ServerWebApi where TLocation : BaseLocation
    {
        public void GetLocations(Action<List<TLocation>> callback)
        {
            RequestAuth<List<TLocation>>("locations/GetLocations",
                                      callback);
        }

        public IObservable<List<TLocation>> GetLocationsObservable()
        {
            return RequestAuthObservable<List<TLocation>>("locations/GetLocations");
        }
    }
}
