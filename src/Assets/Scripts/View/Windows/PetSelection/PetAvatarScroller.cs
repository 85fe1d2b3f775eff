using Assets.Scripts.Models.PetSelection;
using UnityEngine;


namespace Assets.Scripts.View.Windows.PetSelection
{
    /// <summary>
    /// Binds the generic scroller to pet avatar icons and data, adding nothing.
    /// </summary>
    public class PetAvatarScroller : Helpers.SimpleScroller<PetAvatarIcon, PetAvatarInfo>
    {
    }
}
