/*
 * Wraps a UserBonus in a ReactiveProperty that always holds the wrapper itself, so subscribers are
 * notified through that property each time SetBonus replaces the bonus.
 */
using System;
using Assets.Platform.WebApi.DTO;
using UniRx;

public class BonusWrapper
{
    private readonly ReactiveProperty<BonusWrapper> _property = new ReactiveProperty<BonusWrapper>();
    private UserBonus _bonus;

    public BonusWrapper()
    {
        // Setting itself as the value makes HasValue true and gives each new subscriber the
        // wrapper at once.
        _property.Value = this;
    }

    public IReactiveProperty<BonusWrapper> Property => _property;

    public UserBonus Bonus => _bonus;

    public bool HasValue => _property.Value != null;

    public bool IsBonusAvailable
    {
        get
        {
            if (_bonus == null)
                return false;

            // Available when cooldown plus timer is approximately zero seconds.
            var res = MathExtensions.IsApproximatelyZero(LeftTime);
            return res;
        }
    }

    public double LeftTime
    {
        get
        {
            if (_bonus == null)
                return 0;

            var span = _bonus.Cooldown.Add(_bonus.Timer);
            return span.TotalSeconds;
        }
    }

    public void SetBonus(UserBonus bonus)
    {
        _bonus = bonus;
        // The forced notification is needed because the value is the same instance; a plain
        // assignment of an equal value would not notify.
        _property.SetValueAndForceNotify(this);
    }

    public IDisposable Subscribe(Action<BonusWrapper> observer)
    {
        return _property.Subscribe(observer);
    }
}
