using System;
using Assets.Platform.WebApi.DTO;
using UnityEngine;

public static class BonusExtensions
{
    public static bool IsInWaitMode(this UserBonus bonus)
    {
        // Wait mode means the timer still runs, independent of the cooldown.
        return bonus.Timer.TotalSeconds > 0;
    }

    public static bool IsReadyToBeShownInStore(this UserBonus bonus)
    {
        return bonus.Cooldown.TotalSeconds.IsApproximatelyZero();
    }

    [System.Obsolete]
    public static bool IsReadyToCollect(this UserBonus bonus)
    {
        return bonus.Cooldown.TotalSeconds.IsApproximatelyZero() && bonus.Timer.TotalSeconds.IsApproximatelyZero();
    }

    public static bool IsReadyToCollection(this UserBonus bonus)
    {
        return bonus.Cooldown.TotalSeconds.IsApproximatelyZero() && bonus.Timer.TotalSeconds.IsApproximatelyZero();
    }

    /// <summary>
    /// Cooldown runs first and then the timer, so the total wait is their sum.
    /// </summary>
    public static float SecondsToCollect(this UserBonus bonus)
    {
        return (float)bonus.Cooldown.TotalSeconds + (float)bonus.Timer.TotalSeconds;
    }

    /// <summary>
    /// Elapsed time is spent on the cooldown first and only the rest on the timer, each clamped to
    /// what remains. E.g. cooldown 10s, timer 20s, 15s elapsed gives 0s and 15s.
    /// </summary>
    public static void UpdateBonusCorrespondToTime(this UserBonus bonus, float bonusLastUpdateTime)
    {
        float deltaTime = Time.realtimeSinceStartup - bonusLastUpdateTime;

        //in any case bonus not available before cooldown rich 0
        //also we can reset bonus there is need to wait a little bit 
        //2 line below exist because of not possible to make some simple math notations with DateTime
        //e.g timer.Seconds - deltaTime.Seconds that's why there is using floor and max function
        var cooldownTime = Mathf.Min((float)bonus.Cooldown.TotalSeconds, deltaTime);
        var timerTimer = Mathf.Min(Mathf.Max(deltaTime - (float)bonus.Cooldown.TotalSeconds, 0), (float)bonus.Timer.TotalSeconds);

        bonus.Cooldown = bonus.Cooldown.Subtract(TimeSpan.FromSeconds(cooldownTime));
        bonus.Timer = bonus.Timer.Subtract(TimeSpan.FromSeconds(timerTimer));

        //case when there is extremely small number left e.g 0.05
        //and bonus IsInWaitMode() return true this makes green text timer
        //that's why extremely small number equal to zero
        if (bonus.Cooldown.TotalSeconds < 0.5)
            bonus.Cooldown = new TimeSpan();
        if (bonus.Timer.TotalSeconds < 0.5)
            bonus.Timer = new TimeSpan();
    }
}
