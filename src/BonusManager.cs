/*
 * Keeps one BonusWrapper per bonus, found by client id or store type id, and keeps the wrappers
 * filled from the server. Bonuses are requested when the platform becomes ready, every 60 seconds,
 * and again just after the soonest running timer should end. Each response is fed into the
 * wrappers and raises IsBonusReceived. Callers can take a wrapper before any data arrives, collect
 * a bonus through the service, or push a bonus list in themselves.
 */
using Assets.Platform;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class BonusManager
{
    public event Action<string> OnBonusCollected;
    [System.Obsolete]
    public event EventHandler BonusReceived;

    public UniRx.IReadOnlyReactiveProperty<bool> IsBonusReceived => _bonusReceived;

    /// <summary>
    /// For an unknown id, an empty wrapper is registered under the client id alone, so a subscriber
    /// can hold it before the server sends that bonus. ReceiveBonuses later fills the same wrapper
    /// when the client id matches. An empty id returns null.
    /// </summary>
    public BonusWrapper SubscribeByBonusTypeClientId(string bonusTypeClientId)
    {
        if (string.IsNullOrEmpty(bonusTypeClientId)) return null;

        BonusWrapper bonus;
        if (!_controllers.TryGetValue(bonusTypeClientId, out bonus))
        {
            bonus = new BonusWrapper();
            _controllers.Add(bonusTypeClientId, null, bonus);
        }

        return bonus;
    }

    private readonly MultyKeyDictionary<string, BonusWrapper> _controllers = new MultyKeyDictionary<string, BonusWrapper>();
    private readonly BonusesService _bonusService;
    private float _receiveBonusesTime;
    private bool _isUserAuthorized;

    private System.IDisposable _requestDisposable;

    private readonly BoolReactiveProperty _bonusReceived = new BoolReactiveProperty();

    public BonusManager()
    {
        _bonusService = PlatformInstaller.DiContainer.Resolve<BonusesService>();

        var platform = PlatformInstaller.DiContainer.Resolve<PlatformMain>();
        platform.PlatformReady.Subscribe(success =>
        {
            _isUserAuthorized = success;
            if (success)
            {
                RequestBonuses();
            }
        });

        // Polls every 60 seconds alongside the timed requests; RequestBonuses does nothing until
        // PlatformReady has reported true.
        Observable.Repeat(Observable.Timer(TimeSpan.FromSeconds(60)))
            .Subscribe(t =>
            {
                RequestBonuses();
            });
    }

    private void RequestBonuses()
    {
        if (_isUserAuthorized)
            _bonusService.GetAll(ReceiveBonuses);
    }

    public void ForceUpdateBonuses(List<UserBonus> receivedBonuses)
    {
        ReceiveBonuses(receivedBonuses);
    }

    private void ReceiveBonuses(List<UserBonus> receivedBonuses)
    {
        if (receivedBonuses == null)
        {
            return;
        }
        _receiveBonusesTime = Time.realtimeSinceStartup;

        var minSeconds = 0.0;

        for (var i = 0; i < receivedBonuses.Count; i++)
        {
            UserBonus bonus = receivedBonuses[i];
            if (bonus == null)
            {
                continue;
            }

            // With the receipt time just set, deltaTime is near zero, so this mainly rounds
            // cooldowns and timers below half a second down to zero.
            bonus.UpdateBonusCorrespondToTime(_receiveBonusesTime);
            BonusWrapper bonusWrapper;
            // Looks up by client id first, then by store type id. A new wrapper is registered
            // under both keys, with empty ids stored as null.
            if (!_controllers.TryGetValue(bonus.BonusTypeClientId, out bonusWrapper)
                && !_controllers.TryGetValue(bonus.StoreTypeId, out bonusWrapper))
            {
                bonusWrapper = new BonusWrapper();
                _controllers.Add(string.IsNullOrEmpty(bonus.BonusTypeClientId) ? null : bonus.BonusTypeClientId, string.IsNullOrEmpty(bonus.StoreTypeId) ? null : bonus.StoreTypeId, bonusWrapper);
            }
            bonusWrapper.SetBonus(bonus);

            var bonusLeftTime = bonusWrapper.LeftTime;
            if (bonusLeftTime > 0)
            {
                // A minSeconds of 0 means none has been found yet, so the first positive LeftTime
                // is taken and after that only smaller ones. For example, left times 0, 40 and 15
                // give 15.
                if (Math.Abs(minSeconds) < double.Epsilon || bonusLeftTime < minSeconds)
                {
                    minSeconds = bonusLeftTime;
                }
            }
        }

        //event need in order to one time to bonuses icon and to make possible to show or hide animation
        _bonusReceived.SetValueAndForceNotify(true);//to show bonusicon in club
        // IsBonusReceived was force-notified just above, so its listeners hear every response even
        // though the value stays true.
        if (BonusReceived != null)
        {
            BonusReceived(this, EventArgs.Empty);
        }

        // A refresh is scheduled 0.5 s after the soonest bonus is ready and replaces any earlier
        // timer, so with 15 s left the request runs at 15.5 s. When no bonus is waiting, no new
        // timer is set and any earlier one keeps running.
        if (minSeconds > 0)
        {
            if (_requestDisposable != null)
            {
                _requestDisposable.Dispose();
            }
            //add 0.5 second in order not to make server overloads
            _requestDisposable = Observable.Timer(TimeSpan.FromSeconds(minSeconds + 0.5))
                .Subscribe(t =>
                {
                    RequestBonuses();
                });
        }
    }

    public void CollectBonusById(string id)
    {
        BonusWrapper bonusWrapper;
        if (!_controllers.TryGetValue(id, out bonusWrapper))
        {
            return;
        }

        // Only a wrapper whose bonus reports itself available is collected. The service's reply is
        // handled like a normal response, and then OnBonusCollected receives the id the caller
        // passed.
        if (bonusWrapper.HasValue && bonusWrapper.IsBonusAvailable)
        {
            _bonusService.CollectObservable(bonusWrapper.Bonus.BonusId).
                First().
                Subscribe(b =>
                {
                    ReceiveBonuses(b);
                    if (OnBonusCollected != null)
                    {
                        OnBonusCollected(id);
                    }
                });

        }
    }

    /// <summary>
    /// Like SubscribeByBonusTypeClientId, this registers an empty wrapper for an unknown client id.
    /// It then returns that wrapper's bonus id, or null while no bonus has been set.
    /// </summary>
    public string GetBonusIdByClientId(string clientId)
    {
        if (string.IsNullOrEmpty(clientId)) return null;

        BonusWrapper bonus;
        if (!_controllers.TryGetValue(clientId, out bonus))
        {
            bonus = new BonusWrapper();
            _controllers.Add(clientId, null, bonus);
        }

        if (bonus != null && bonus.Bonus != null)
        {
            return bonus.Bonus.BonusId;
        }

        return null;
    }
}
