// The boosters' part of the match screen (Unity's part: what the prefab files wire): the hint mark's
// prefab, whose two frames each hold their glow image as first child. Called by MatchScene.Build.
using UnityEngine;

namespace Host
{
    public static class BoosterScene
    {
        public static void Build()
        {
            var hint = Placeholders.Prefab<HintVFXView>();
            var view = hint.GetComponent<HintVFXView>();
            foreach (var n in new[] { "1", "2" })
            {
                var glow = (Component)Field(view, "_glowImage" + n);
                glow.transform.SetParent(((Component)Field(view, "_borderGlowTransform" + n)).transform, false);
            }
            Resources.Register("Prefabs/HintVFXView", view);
        }

        static object Field(object target, string name) =>
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }
}
