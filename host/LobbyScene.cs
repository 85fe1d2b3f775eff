// The lobby's part of the scenes (Unity's part: what the main scene and the prefabs wire for the lobby):
// the location carousel and the pet/ring carousels with their scroll views and item prefabs, the ring
// holders, and the locations' art and music by position.
using System.Collections.Generic;
using Assets.Platform.InGameSettings.Scripts.View;
using Assets.Platform.PlayerStats.Scripts;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.View.Windows;
using Assets.Scripts.View.Windows.Locations;
using Assets.Scripts.View.Windows.PetSelection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class LobbyScene
    {
        // Positions the server's locations use (one is disabled, one is "coming soon").
        const int Positions = 5;

        // Main scene, before it is filled: the lobby window and its pet selection window.
        public static void Build(GameObject lobby)
        {
            var window = lobby.GetComponent<LobbyWindow>();
            lobby.AddComponent<GraphicRaycaster>();
            Scenes.Set(window, "locationsScroller", Carousel<LocationsScroller>("locationsScroller", lobby.transform, LocationIconPrefab()));
            Scenes.Set(window, "userPicInfo", RingHolder("userPicInfo", lobby.transform));

            var pets = lobby.GetComponentInChildren<PetSelectionWindow>(true);
            Scenes.Set(pets, "petScroller", Carousel<PetAvatarScroller>("petScroller", pets.transform, AvatarIconPrefab()));
            Scenes.Set(pets, "ringScroller", Carousel<RingAvatarScroller>("ringScroller", pets.transform, AvatarIconPrefab()));

            // The settings popup (from the loader scene) takes volume as 0..100.
            var settings = Assets.Platform.Common.PlatformTools.FindObject<InGameSettingsPopup>();
            if (settings != null) ((Slider)Scenes.Get(settings, "soundVolumeSlider")).maxValue = 100f;

            // The art config lives on from the loader scene: every position gets art and a music track.
            var config = Object.FindObjectOfType<LocationsAssetConfig>();
            if (config == null) return;
            config.locationAssetData = config.locationAssetData ?? new List<LocationAssetsData>();
            for (int position = 1; position <= Positions; position++)
            {
                LocationAssetsData data = config.LocationAssetsByPosition(position);
                if (data == null)
                {
                    data = LocationAssets(position);
                    config.locationAssetData.Add(data);
                }
                if (data.music == null) data.music = new AudioClip { name = "LocationMusic" + position };
            }
        }

        // A location position's art: blank sprites and a placeholder icon prefab.
        public static LocationAssetsData LocationAssets(int position) => new LocationAssetsData
        {
            position = position, background = new Sprite(), foreground = new Sprite(), icon = new Sprite(),
            smallIcon = Placeholders.NewPrefab("LocationIcon" + position)
        };

        static T Carousel<T>(string name, Transform parent, GameObject itemPrefab) where T : Component
        {
            var go = Child(name, parent, typeof(ScrollRect));
            var content = Child("content", go.transform, typeof(HorizontalLayoutGroup));
            go.GetComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
            var scroller = go.AddComponent<T>();
            Scenes.Set(scroller, "itemPrefab", itemPrefab.transform);
            return scroller;
        }

        // A location card: its play button with a label, and the unlock effect hidden until played.
        static GameObject LocationIconPrefab()
        {
            var prefab = Placeholders.NewPrefab("LocationIcon");
            var icon = prefab.AddComponent<LocationsIcon>();
            var play = Child("PlayLocation", prefab.transform, typeof(Image), typeof(Button), typeof(ButtonSelectLocation));
            Child("Text", play.transform, typeof(Text)).GetComponent<Text>().text = "PLAY";
            Scenes.Set(icon, "_playBtn", play.GetComponent<ButtonSelectLocation>());
            var unlock = Child("_unlock", prefab.transform);
            unlock.SetActive(false);
            Scenes.Set(icon, "_unlock", unlock);
            var progress = Child("_rewardsProgress", prefab.transform, typeof(RewardsProgressView)).GetComponent<RewardsProgressView>();
            Scenes.Set(progress, "_picHolder", RingHolder("_picHolder", progress.transform));
            Scenes.Set(icon, "_rewardsProgress", progress);
            Placeholders.Fill(prefab);
            return prefab;
        }

        static GameObject AvatarIconPrefab()
        {
            var prefab = Placeholders.NewPrefab("AvatarIcon");
            prefab.AddComponent<PetAvatarIcon>();
            return prefab;
        }

        // Ring pictures go into the holder's "RingAvatarHolder" child.
        static UserRingPicHolder RingHolder(string name, Transform parent)
        {
            var go = Child(name, parent, typeof(UserRingPicHolder));
            Child("RingAvatarHolder", go.transform);
            return go.GetComponent<UserRingPicHolder>();
        }

        static GameObject Child(string name, Transform parent, params System.Type[] components) => Scenes.Ui(name, parent, components);
    }
}
