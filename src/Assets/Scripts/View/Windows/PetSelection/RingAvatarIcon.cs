/*
 * Ring-scroller variant of the pet icon; it only makes the inner AvatarViewProvider treat it as
 * the bottom scroller, so the lock label can appear.
 */
using Assets.Scripts.Models.PetSelection;
using UnityEngine;

namespace Assets.Scripts.View.Windows.PetSelection
{
    [RequireComponent(typeof(CanvasGroup))]
    public class RingAvatarIcon : PetAvatarIcon
    {
        protected override void ApplyAvatarInfo(AvatarViewProvider provider, PetAvatarInfo data)
        {
            if (provider != null)
            {
                provider.ApplyAvatarInfo(data, true);
            }
        }
    }
}
