/*
 * Runs the prize ladder of the catch-the-light game. The bars are filled from the configured prize
 * list, and an index counts how many steps the player has climbed: -1 means no prize and step 0 is
 * the bottom bar. Before play, a looping blink walks up the bars, and setting CurrentIndex stops
 * it. IncAndGetPrize and DecAndGetPrize keep the index between -1 and the top step and repaint the
 * ladder. CurrentPrize, NextPrize and CurrentSpeed all find a step's bar with bar = Length - index
 * - 1.
 */
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using Assets.Platform.WebApi.DTO.MiniGames;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
public class PrizesStreak : MonoBehaviour
{
    [Inject]
    private BonusGamesModel _bonusGames;
    
    [SerializeField]
    private PrizeBarView[] prizes;

    private int currInd = -1;
    public int CurrentIndex
    {
        get => currInd;
        set
        {
            currInd = value;
            RemoveIddle();
        }
    }
    
    public void Init()
    {
        IList<CatchTheLightPrize> takeOnlyPrizes;
        
        if (_bonusGames.TryGetSettings<CatchTheLightSettings>("catch_the_light", out var ctlSettings))
        {
            takeOnlyPrizes = ctlSettings.Prizes;
        }
        else
        {
            Debug.LogWarning("Can't find CatchTheLightSettings!");
            takeOnlyPrizes = CatchTheLightDefaultConfigs.Prizes;
        }
        
        currInd = -1;
        for (var i = 0; i < prizes.Length; i++)
        {
            var prizeBar = prizes[i];
            // Bars are filled in reverse, so the last bar gets the first prize in the list. The
            // list needs at least as many entries as there are bars.
            prizeBar.SetPrizeValue(takeOnlyPrizes[takeOnlyPrizes.Count - i - 1]);
        }

        UpdateStreakHighlight(false);

        SwitchIddleMode(prizes.Length-1);
    }

    /// <summary>
    /// Blinks one bar every 0.3 seconds, moving upward to bar 0 and then wrapping to the bottom
    /// bar. It repeats until RemoveIddle calls LeanTween.cancel on this object.
    /// </summary>
    private void SwitchIddleMode(int index) {

        if (index < 0) {
            index = prizes.Length - 1;
        }
        
        prizes[index].Blink();

        LeanTween.delayedCall(gameObject, 0.3f, () => {
            SwitchIddleMode(index-1);
        });

    }

    public void RemoveIddle() {

        // Only tweens on this object are cancelled. A bar's own Blink callback can still fire up
        // to 0.3 seconds later and darken that bar, and the repaint scheduled at 0.4 seconds
        // undoes this.
        LeanTween.cancel(gameObject);
        UpdateStreakHighlight(false);

        //Important, because when we deal to 'no prize' we have to stop iddle for some time 
         LeanTween.delayedCall(gameObject, 0.4f, () => {
             UpdateStreakHighlight(false);
         });
    }

    /// <summary>
    /// Speed of the next prize up. At the top step there is no next prize, so it falls back to bar
    /// 0, the top bar.
    /// </summary>
    public float CurrentSpeed => NextPrize?.Speed ?? prizes[0].PrizeData.Speed;

    public long IncAndGetPrize()
    {
        currInd++;
        
        if (currInd > prizes.Length - 1)
            currInd = prizes.Length - 1;
        
        UpdateStreakHighlight(true);
        
        return (long)(CurrentPrize?.Amount ?? 0);
    }

    public long DecAndGetPrize()
    {
        currInd--;
        
        if (currInd < 0)
            currInd = -1;

        UpdateStreakHighlight(false);
        
        return (long)(CurrentPrize?.Amount ?? 0);
    }
    
    private void UpdateStreakHighlight(bool isAnimated)
    {
        for (int i = 0; i < prizes.Length; i++)
        {
            // i is the streak step and ind is the bar that shows it. Steps below the current one
            // stay lit, the current step is lit and may animate, and the rest go dark.
            var ind = prizes.Length - i - 1;
            if (currInd > i)
            {
                prizes[ind].SetHighlight(true, false);
            }
            else if (currInd == i)
            {
                prizes[ind].SetHighlight(true, isAnimated);
            }
            else
            {
                prizes[ind].SetHighlight(false, false);
            }
        }

        // Bar of the next step. With 5 bars, index -1 gives bar 4, index 2 gives bar 1, and index
        // 4 gives -1, so no cue is played. This must run after the loop, because SetHighlight
        // would clear the cue.
        var nextPrizeInd = currInd < 0 ? prizes.Length-1 : prizes.Length - currInd - 2;
        if (nextPrizeInd >= 0 && nextPrizeInd < prizes.Length) {
            prizes[nextPrizeInd].PlayNext();
        }

    }

    public CatchTheLightPrize CurrentPrize
    {
        get
        {
            var ind = prizes.Length - currInd - 1;
            // Null before the first step (index -1), so the increment and decrement methods return
            // 0 there.
            return (ind < 0 || currInd < 0) ? null : prizes[ind].PrizeData;

        }
    }
    
    public CatchTheLightPrize LowerPrize
    {
        get
        {
            return prizes.Length > 0 ? prizes[prizes.Length-1].PrizeData : null;

        }
    }
    
    private CatchTheLightPrize NextPrize
    {
        get
        {
            var ind = prizes.Length - currInd - 2;
            return (ind < 0) ? null : prizes[ind].PrizeData;

        }
    }
    
    public bool IsNextPrizeAvailable()
    {
        return NextPrize != null;
    }
}
}
