/*
 * Wraps the authorized bonus endpoints; every call gets back a list of UserBonus, offered through
 * a callback for listing and collecting and as an observable for collecting and resetting.
 */
using System;
using System.Collections.Generic;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using UniRx;

namespace Assets.Platform.WebApi
{
    public class BonusesService : ServerWebApi, IBonusesService
    {
        public void GetAll(Action<List<UserBonus>> callback)
        {
            RequestAuth<List<UserBonus>>("bonuses/getAll", callback);
        }
        
        public void Collect(string bonusId, Action<List<UserBonus>> callback)
        {
            // The id is appended to the path exactly as given, so it must already be usable inside
            // a URL.
            RequestAuth<List<UserBonus>>("bonuses/collect/" + bonusId, callback);
        }
        
        public IObservable<List<UserBonus>> CollectObservable(string bonusId)
        {
            return RequestAuthObservable<List<UserBonus>>("bonuses/collect/" + bonusId);
        }

        public IObservable<List<UserBonus>> ResetBonus(string bonusId)
        {
            return RequestAuthObservable<List<UserBonus>>("bonuses/reset/" + bonusId);
        }
    }
}
