// The bonus games' scenes and their win/lose popup, built in code (Unity's part: the scene and prefab
// files are not here). Each scene holds a SceneContext (injecting from the platform's container) and the
// game's root with its component and the parts it wires: lamps and prize bars, rows of boxes, a wheel's
// labels, three reels, the button a player taps. Placeholders.Fill gives blanks for the rest (art, sounds).
using System;
using Assets.Platform.Colorizing;
using Assets.Platform.Common;
using Assets.Platform.MiniGames.CatchTheLight.Scripts;
using Assets.Platform.MiniGames.DantesSpinWheel.scripts;
using Assets.Platform.MiniGames.PickABox.scripts;
using Assets.Platform.MiniGames.PickTheBox.scripts;
using Assets.Platform.MiniGames.SlotMachine.Scripts;
using Assets.Platform.MiniGames.SpinWheel.scripts;
using Assets.Platform.MiniGames.WinLosePopup.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Host
{
    public static class BonusGameScenes
    {
        // Scene names as Resources/BonusGamesConfig maps the bonus game ids to them.
        public static void Register()
        {
            EngineLoop.SceneBuilders["CatchTheLight"] = BuildCatchTheLight;
            EngineLoop.SceneBuilders["PickABox"] = BuildPickABox;
            EngineLoop.SceneBuilders["SpinWheel"] = () => BuildWheel<SpinWheelGame, WheelAnimation>();
            EngineLoop.SceneBuilders["DantesSpinWheel"] = () => BuildWheel<DantesSpinWheelGame, DantesWheelAnimation>();
            EngineLoop.SceneBuilders["SlotMachine"] = BuildSlotMachine;
        }

        // PlatformMain's prefabMiniGamesWinLose: the holder and its (hidden) popup with the collect button,
        // the share toggle and the texts the popup fills.
        public static GameObject WinLosePopupPrefab()
        {
            var prefab = Placeholders.NewPrefab("MiniGamesWinLoseHolder");
            var holder = prefab.AddComponent<MiniGamesWinLoseHolder>();
            var popup = Ui("MiniGamesWinLosePopup", prefab.transform, typeof(PopupGenericAnimation), typeof(UIMultiColorizer));
            popup.SetActive(false);
            var view = popup.AddComponent<MiniGamesWinLosePopup>();
            Scenes.Set(holder, "miniGamesWinLosePopup", view);
            var button = Ui("CollectButton", popup.transform, typeof(Image)).AddComponent<MiniGamesWinLoseCustomButton>();
            Ui("Text", button.transform, typeof(Text));
            Scenes.Set(view, "button", button);
            Scenes.Set(view, "prizeText", Ui("prizeText", popup.transform, typeof(Text)));
            Ui("ShareToggle", popup.transform, typeof(Toggle));
            Placeholders.Fill(prefab);
            return prefab;
        }

        // Twelve lamps (the seventh wins) and ten prize bars, one per rung of the server's ladder.
        static void BuildCatchTheLight()
        {
            var game = Game<CatchTheLightGame>();
            var lamps = Ui("LampsStreak", game.transform).AddComponent<LampsStreak>();
            Scenes.Set(lamps, "pointers", Many(12, i =>
            {
                var lamp = Ui("Lamp" + i, lamps.transform).AddComponent<LampLight>();
                Scenes.Set(lamp, "lightImage", Ui("Light", lamp.transform, typeof(Image)));
                return lamp;
            }));
            var prizes = Ui("PrizesStreak", game.transform).AddComponent<PrizesStreak>();
            Scenes.Set(prizes, "prizes", Many(10, i =>
            {
                var bar = Ui("PrizeBar" + i, prizes.transform).AddComponent<PrizeBarView>();
                Scenes.Set(bar, "_label", Label("Label", bar.transform));
                Scenes.Set(bar, "_light1", Ui("Light1", bar.transform, typeof(Animator)));
                Scenes.Set(bar, "_light2", Ui("Light2", bar.transform, typeof(Animator)));
                return bar;
            }));
            Scenes.Set(game, "lampsStreak", lamps);
            Scenes.Set(game, "prizesStreak", prizes);
            Scenes.Set(game, "stopButton", Ui("StopButton", game.transform, typeof(Image)).AddComponent<StopCustomButton>());
            Placeholders.Fill(game.gameObject);
        }

        // Four rows of three boxes, side by side so the selector can move along them.
        static void BuildPickABox()
        {
            var game = Game<PickABoxGame>();
            for (int row = 0; row < 4; row++)
            {
                int r = row;
                Scenes.Set(game, "_line" + (r + 1), Many(3, i =>
                {
                    var box = Ui("Box" + r + i, game.transform).AddComponent<IceCube>();
                    box.transform.position = new Vector3(200 * i, -200 * r, 0);
                    Scenes.Set(box, "_prizeLabel", Label("PrizeLabel", box.transform));
                    return box;
                }));
            }
            Scenes.Set(game, "_stopButton", Button("StopButton", game.transform));
            Placeholders.Fill(game.gameObject);
        }

        // The wheel's sixteen prize labels (the first sits under the arrows) and its pull handle.
        static void BuildWheel<TGame, TAnimation>() where TGame : Component where TAnimation : WheelAnimation
        {
            new GameObject("SceneContext").AddComponent<SceneContext>();
            var root = Ui(typeof(TGame).Name, null, typeof(Animator), typeof(AudioSource));
            var wheel = root.AddComponent<TAnimation>();
            var game = root.AddComponent<TGame>();
            var labels = Many(16, i => Ui("Prize" + i, root.transform, typeof(Text)).GetComponent<Text>());
            Scenes.Set(wheel, "_prizes", labels);
            Scenes.Set(game, "_allTextOnWheel", labels);
            Scenes.Set(game, "_button", Button("PullButton", root.transform));
            Placeholders.Fill(root);
        }

        // Three reels of three symbols each, and the pull handle.
        static void BuildSlotMachine()
        {
            var game = Game<SlotMachineGame>();
            Scenes.Set(game, "_slots", Many(3, i =>
            {
                var reel = Ui("Reel" + i, game.transform).AddComponent<SlotItem>();
                Scenes.Set(reel, "_slotImages", Many(3, j => Ui("Symbol" + j, reel.transform).AddComponent<SlotImageWithLayout>()));
                return reel;
            }));
            Scenes.Set(game, "_actionButton", Button("PullButton", game.transform));
            Placeholders.Fill(game.gameObject);
        }

        static T Game<T>() where T : Component
        {
            new GameObject("SceneContext").AddComponent<SceneContext>();
            return Ui(typeof(T).Name, null, typeof(AudioSource)).AddComponent<T>();
        }

        static T[] Many<T>(int count, Func<int, T> make)
        {
            var items = new T[count];
            for (int i = 0; i < count; i++) items[i] = make(i);
            return items;
        }

        static GameObject Ui(string name, Transform parent, params Type[] components) => Scenes.Ui(name, parent, components);

        // A label with the outline the games recolour.
        static Text Label(string name, Transform parent) => Ui(name, parent, typeof(Text), typeof(Outline)).GetComponent<Text>();

        static Button Button(string name, Transform parent) => Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
    }
}
