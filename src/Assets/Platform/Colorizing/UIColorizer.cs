/*
 * Recolors a Graphic, using the serialized _target or else looking one up on its own GameObject
 * and caching it.
 */
namespace Assets.Platform.Colorizing
{
    using UnityEngine;
    using UnityEngine.Assertions;
    using UnityEngine.UI;

    [RequireComponent(typeof(Graphic))]
    public class UIColorizer : UIColorizerBase
    {
        [SerializeField] private Graphic _target;

        private Graphic Target => _target ?? (_target = GetComponent<Graphic>());

        protected override void ChangeColor(Color color)
        {
            ChangeColor(Target, color);
        }
    }
}
