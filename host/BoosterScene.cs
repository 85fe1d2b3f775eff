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
            var panel = Scenes.Ui("BoosterPanel", window.transform).AddComponent<BoosterButtonsPanel>();
            window.BoosterPanel = panel;
            foreach (var (field, name) in new[] { ("hintButton", "UseHintBoosterBtn"), ("jokerButton", "UseBombBoosterBtn"),
                ("magnetButton", "UseMagnetBoosterBtn"), ("undoButton", "UseUndoBoosterBtn") })
            {
                var button = Scenes.Ui(name, panel.transform, typeof(Image), typeof(Button));
                button.GetComponent<Button>().targetGraphic = button.GetComponent<Image>();    // its own image, dimmed when locked
                Scenes.Set(panel, field, button.AddComponent<BoosterButton>());
            }

            // The bubble a tap on a locked joker shows: hidden until then, faded through its canvas group.
            var bubble = Scenes.Ui("_tutorialTextBubble", panel.transform, typeof(CanvasGroup));
            Scenes.Ui("Text", bubble.transform, typeof(Text));
            bubble.SetActive(false);
            Scenes.Set(panel, "_tutorialTextBubble", bubble);

            foreach (var pile in window.DeckTableaus)
                foreach (var end in new[] { "selectionArrowTop", "selectionArrowBottom" })
                {
                    var arrow = Scenes.Ui(end, pile.transform, typeof(Image), typeof(Animator));
                    Scenes.Set(pile, end, arrow.AddComponent<SelectionArrow>());
                }

            var hint = Placeholders.Prefab<HintVFXView>();
            var view = hint.GetComponent<HintVFXView>();
            foreach (var n in new[] { "1", "2" })
            {
                var glow = (Component)Scenes.Get(view, "_glowImage" + n);
                glow.transform.SetParent(((Component)Scenes.Get(view, "_borderGlowTransform" + n)).transform, false);
            }
            Resources.Register("Prefabs/HintVFXView", view);
        }
    }
}
