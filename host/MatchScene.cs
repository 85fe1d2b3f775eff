// The match screen's part of the main scene (Unity's part: what the scene and prefab files wire):
// the game window's piles and both players' foundation rows as arrays of views, the end-game buttons,
// the card deck asset with a blank sprite for every card, the card, booster-purchase and king-effect prefabs, and
// the result window's level-up widget. Called by Scenes.BuildMain before the placeholders fill the rest.
using System.Reflection;
using Assets.Scripts.View.Windows.GameResults;
using Helper;
using UnityEngine;
using UnityEngine.UI;
using View;

namespace Host
{
    public static class MatchScene
    {
        public static void Build(GameObject gamePlayWindow)
        {
            var window = gamePlayWindow.GetComponent<GamePlayWindow>();
            window.DeckTableaus = Views<DeskTableauView>(gamePlayWindow.transform, "DeskTableau", 7);
            foreach (var column in window.DeckTableaus)
                ((RectTransform)column.transform).sizeDelta = new Vector2(100, 700); // a column runs down the screen
            window.Foundations = Views<FoundationTableauView>(gamePlayWindow.transform, "Foundation", 4);
            var panel = Views<UsersPanelView>(gamePlayWindow.transform, "UsersPanel", 1)[0];
            window.UsersPanel = panel;
            panel.opponentFoundations = Views<OpponentFoundationView>(panel.transform, "OpponentFoundation", 4);
            panel.myFoundations = Views<OpponentFoundationView>(panel.transform, "MyFoundation", 4);
            var endGame = Scenes.Ui("EndGameButton", panel.transform, typeof(Image), typeof(Button));
            Scenes.Set(panel, "endGameButtons", new[] { endGame.GetComponent<Button>() });

            // The objects a surprise card's prize flies to, looked up by name.
            foreach (var name in new[] { "PlayerNameText", "UseBombBoosterBtn", "UseMagnetBoosterBtn", "UseHintBoosterBtn", "UseUndoBoosterBtn" })
                Scenes.Ui(name, panel.transform);

            Resources.Register("Data/CardCollections/DefaultCardCollection", Deck());
            // The card prefab's image is its child "Back", the name the tutorial steps look it up by.
            var card = Placeholders.Prefab<CardView>();
            card.transform.Find("_backImg").name = "Back";
            Resources.Register("Prefabs/CardView", card);
            // The booster purchase effect's prefab fades by a CanvasGroup beside its script.
            var purchase = Placeholders.Prefab<BoosterPurchaseVFXView>();
            purchase.AddComponent<CanvasGroup>();
            Resources.Register("Prefabs/BoosterPurchaseVFXView", purchase);
            // The king effect's prefab plays its clip through an Animator beside its script.
            var king = Placeholders.Prefab<KingEffectView>();
            king.AddComponent<Animator>();
            Resources.Register("Prefabs/KingEffectView", king);
            BoosterScene.Build(window);
        }

        // The result window's level-up widget: its safe button fades in by a CanvasGroup of its own.
        public static void BuildResult(GameObject resultWindow)
        {
            var widget = Scenes.Ui("levelUpWidget", resultWindow.transform, typeof(LevelUpWidget));
            var safe = Scenes.Ui("_safeCrackButton", widget.transform, typeof(Image), typeof(Button), typeof(CanvasGroup));
            Scenes.Set(widget.GetComponent<LevelUpWidget>(), "_safeCrackButton", safe.GetComponent<Button>());
            Scenes.Set(resultWindow.GetComponent<GameResultWindow>(), "levelUpWidget", widget.GetComponent<LevelUpWidget>());
        }

        static T[] Views<T>(Transform parent, string name, int count) where T : Component
        {
            var views = new T[count];
            for (int i = 0; i < count; i++)
                views[i] = Scenes.Ui(count == 1 ? name : name + i, parent).AddComponent<T>();
            return views;
        }

        static CardsVisualCollection Deck()
        {
            var deck = new CardsVisualCollection();
            foreach (FieldInfo f in typeof(CardsVisualCollection).GetFields())
                if (f.FieldType == typeof(Sprite)) f.SetValue(deck, new Sprite());
                else if (f.FieldType == typeof(Sprite[])) f.SetValue(deck, System.Array.ConvertAll((Sprite[])f.GetValue(deck), _ => new Sprite()));
            return deck;
        }
    }
}
