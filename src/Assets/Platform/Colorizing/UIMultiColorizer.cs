/*
 * Recolors every Graphic in a serialized list through the shared fade-or-set helper. This happens
 * either through the base class's enable and shared-color path or directly through
 * ChangeColorManual.
 */
namespace Assets.Platform.Colorizing
{
    using UnityEngine;
    using UnityEngine.UI;

    using System.Collections.Generic;

    public class UIMultiColorizer : UIColorizerBase
    {
        [SerializeField] private List<Graphic> _targets;

        protected override void ChangeColor(Color color)
        {
            if (_targets == null || _targets.Count == 0)
                return;

            for (int i = 0; i < _targets.Count; i++)
                ChangeColor(_targets[i], color);
        }

        /// <summary>
        /// Runs the same loop as a public entry point, so callers can recolor the list without
        /// changing the shared static color.
        /// </summary>
        public void ChangeColorManual(Color color)
        {
            if (_targets == null || _targets.Count == 0)
                return;

            for (int i = 0; i < _targets.Count; i++)
                ChangeColor(_targets[i], color);
        }
    }
}
