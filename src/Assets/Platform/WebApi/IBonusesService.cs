/*
 * Offers bonus operations in two styles: GetAll and Collect hand the bonus list to a callback,
 * while CollectObservable and ResetBonus return observables of that list.
 */
using System;
using System.Collections.Generic;
using Assets.Platform.WebApi.DTO;
using UniRx;

namespace Assets.Platform.WebApi
{
    public interface IBonusesService
    {
        void GetAll(Action<List<UserBonus>> callback);
        void Collect(string bonusId, Action<List<UserBonus>> callback);
        IObservable<List<UserBonus>> CollectObservable(string bonusId);
        IObservable<List<UserBonus>> ResetBonus(string bonusId);
    }
}
