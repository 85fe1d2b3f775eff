/*
 * Per-position art and music table that LobbyModel reads to dress each server location; the
 * instance is kept across scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using UnityEngine;
using Assets.Platform.WebApi.Core;

namespace Assets.Scripts.Models.Lobby
{
    public class LocationsAssetConfig : Singleton<LocationsAssetConfig>
    {
        public List<LocationAssetsData> locationAssetData;
        
        public void Awake()
        {
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Returns the first entry whose position matches, or null when none does, which makes
        /// SetLocations skip that location.
        /// </summary>
        public LocationAssetsData LocationAssetsByPosition(int position)
        {
            return locationAssetData.FirstOrDefault(data => data.position == position);
        }
    }

    [Serializable]
    public class LocationAssetsData
    {
        public int position;
        public Sprite background;
        public Sprite foreground;
        public Sprite icon;

        public GameObject smallIcon;
        public AudioClip music;
    }
}
