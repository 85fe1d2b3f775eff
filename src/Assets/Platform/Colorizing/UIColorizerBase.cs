/*
 * Applies a color to one UI Graphic, tweening over FadeTime with DOTween when Fade is on and
 * otherwise setting it at once.
 */
namespace Assets.Platform.Colorizing
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public abstract class UIColorizerBase : ColorizerBase
    {
        protected void ChangeColor(Graphic target, Color color)
        {
            if (target == null)
                return;

            // A FadeTime of zero or below sets the color instantly, even when Fade is on.
            if (Fade && FadeTime > 0)
                target.DOColor(color, FadeTime);
            else
                target.color = color;
        }
    }
}
