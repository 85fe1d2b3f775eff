/*
 * Base behaviour for components that recolor themselves through one static reactive color shared
 * by every instance. On enable, each instance applies its serialized Color. Non-manual instances
 * also subscribe to the shared property, so SetColor recolors all of them that are enabled.
 */
namespace Assets.Platform.Colorizing
{
    using System;
    using UniRx;
    using UnityEngine;

    public abstract class ColorizerBase : MonoBehaviour
    {
        [SerializeField]
        protected bool Fade;
        [SerializeField]
        protected float FadeTime = .5f;
        [SerializeField]
        protected ColorizeColor Color = ColorizeColor.White;
        [SerializeField]
        protected bool Manual;

        private static readonly ColorReactiveProperty OnColorChanged = new ColorReactiveProperty();
        private static bool _colorSet;
        private System.IDisposable _subscriber;

        protected abstract void ChangeColor(Color color);

        private void OnEnable()
        {
            if (Manual)
                ChangeColor(Color);
            else
            {
                ChangeColor(Color);
                // The _colorSet filter drops the property's initial value, which the reactive
                // property replays on subscribe before any SetColor call.
                _subscriber = OnColorChanged.Where(_ => _colorSet).Subscribe(ChangeColor);
            }
        }
        private void OnDisable()
        {
            _subscriber?.Dispose();
        }

        public static void SetColor(Color color)
        {
            // This flag is set before Value is assigned, so the filter lets this push and every
            // later replay through.
            _colorSet = true;
            OnColorChanged.Value = color;
        }
    }
}
