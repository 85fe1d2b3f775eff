// The boosters' part of the match screen (Unity's part: what the scene and prefab files wire): the
// booster buttons (each dimmed through its own image), the locked joker's bubble, the desk piles'
// selection arrows (an image and an animator each), shown while the joker waits for its pile, and
// the hint mark's prefab, whose two frames each hold their glow image as first child.
// Called by MatchScene.Build.
using UnityEngine;
using UnityEngine.UI;
using View;

namespace Host
{
    public static class BoosterScene
    {
        public static void Build(GamePlayWindow window)
        {
            // The booster buttons under the names the surprise cards' prizes fly to.
            var panel = new GameObject("BoosterPanel", typeof(RectTransform)).AddComponent<BoosterButtonsPanel>();
            panel.transform.SetParent(window.transform, false);
            window.BoosterPanel = panel;
            foreach (var (field, name) in new[] { ("hintButton", "UseHintBoosterBtn"), ("jokerButton", "UseBombBoosterBtn"),
                ("magnetButton", "UseMagnetBoosterBtn"), ("undoButton", "UseUndoBoosterBtn") })
            {
                var button = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
                button.transform.SetParent(panel.transform, false);
                button.GetComponent<Button>().targetGraphic = button.GetComponent<Image>();    // its own image, dimmed when locked
                typeof(BoosterButtonsPanel).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(panel, button.AddComponent<BoosterButton>());
            }

            // The bubble a tap on a locked joker shows: hidden until then, faded through its canvas group.
            var bubble = Scenes.Ui("_tutorialTextBubble", panel.transform, typeof(CanvasGroup));
            Scenes.Ui("Text", bubble.transform, typeof(Text));
            bubble.SetActive(false);
            Scenes.Set(panel, "_tutorialTextBubble", bubble);

            foreach (var pile in window.DeckTableaus)
                foreach (var end in new[] { "selectionArrowTop", "selectionArrowBottom" })
                {
                    var arrow = new GameObject(end, typeof(RectTransform), typeof(Image), typeof(Animator));
                    arrow.transform.SetParent(pile.transform, false);
                    typeof(TableauViewBase).GetField(end, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .SetValue(pile, arrow.AddComponent<SelectionArrow>());
                }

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
