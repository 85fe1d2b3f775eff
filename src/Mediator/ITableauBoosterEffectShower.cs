/*
 * Lets a tableau be selected, supply cards for hint effects and toggle raycast ignoring.
 */
using UnityEngine;

namespace Mediator
{
    public interface ITableauBoosterEffectShower
    {
        bool IsSelected { get; set; }
        CardViewMediator[] GetCardToShowHintEffectFrom(int startCard);
        void SetIgnoreRaycast(bool ignore);
    }
}
