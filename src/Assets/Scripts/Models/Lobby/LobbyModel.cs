/*
 * Holds the lobby's ordered list of playable locations and which one is selected, publishing both
 * through UniRx reactive properties so views can react. SetLocations builds the list from server
 * location records joined with per-position art from LocationsAssetConfig, and must run before the
 * index and selection methods, which read the list. Every selection change goes through one shared
 * integer index that the method clamps or picks. It then force-notifies the current-location
 * property, so subscribers fire even when the same location is selected again. Unlock-animation
 * helpers compare location unlock levels with the current user's level and the location ids stored
 * in the user's custom progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.WebApi.Models;
using Model;
using UniRx;
using UnityEngine;
using Assets.Platform.WebApi.Core;

namespace Assets.Scripts.Models.Lobby
{
    public class LobbyModel : ModelBase
    {
        private readonly ReactiveProperty<LocationItemInfo> _currentLocation = new ReactiveProperty<LocationItemInfo>();
        private ReactiveProperty<List<LocationItemInfo>> _locationsReactiveProperty = new ReactiveProperty<List<LocationItemInfo>>();

        public IReadOnlyReactiveProperty<LocationItemInfo> CurrentLocationObservable => _currentLocation;
        public IObservable<List<LocationItemInfo>> LocationsObservable => _locationsReactiveProperty.AsObservable();
        
        private int previousIndex;
        /// <summary>
        /// Position in the built list, not the server Position value; the list skips disabled
        /// locations and those without art, so the two can differ.
        /// </summary>
        private int currentIndex;
        
        public int CurrentLocationIndex => currentIndex;
        
        private LocationsAssetConfig locationsConfig;

        public LobbyModel()
        {
            locationsConfig = Singleton<LocationsAssetConfig>.Instance;
        }

        /// <summary>
        /// Needs a selected location, because CurrentLocation is null before SetLocations or when
        /// the index is out of range; the music is looked up by the location's server Position.
        /// </summary>
        public AudioClip GetCurrentLocationMusic()
        {
            var position = CurrentLocation.Dto.Position;

            return locationsConfig.LocationAssetsByPosition(position).music;
        }

        public LocationItemInfo CurrentLocation
        {
            get
            {
                // Returns null instead of throwing when the list is unset, the index is negative
                // (such as -1 after an empty list or a missing tutorial) or the index is past the
                // end.
                if (_locationsReactiveProperty.Value != null && currentIndex >= 0 && _locationsReactiveProperty.Value.Count > currentIndex)
                    return _locationsReactiveProperty.Value[currentIndex];

                return null;
            }
        }

        /// <summary>
        /// True for index 0 and also for -1, the value left after clamping against an empty list.
        /// </summary>
        public bool IsCurrentLocationFirst => currentIndex <= 0;

        public bool IsCurrentLocationLast => _locationsReactiveProperty.Value != null && currentIndex == _locationsReactiveProperty.Value.Count - 1;

        /// <summary>
        /// Clamps into 0..Count-1: with 5 locations, 9 becomes 4 and -3 becomes 0; with an empty
        /// list the upper clamp yields -1, so the notified location is null.
        /// </summary>
        public void SetLocationIndex(int newIndex)
        {
            previousIndex = currentIndex;
            currentIndex = newIndex;

            if(currentIndex < 0)
                currentIndex = 0;
                
            if (currentIndex >= _locationsReactiveProperty.Value.Count)
                currentIndex = _locationsReactiveProperty.Value.Count - 1;

            _currentLocation.SetValueAndForceNotify(CurrentLocation);

        }

        /// <summary>
        /// Steps left, stops at 0, and notifies even when already at the first location.
        /// </summary>
        public void DecreaseCurrentLocationIndex()
        {
            previousIndex = currentIndex;
            currentIndex--;

            if(currentIndex < 0)
                currentIndex = 0;

            _currentLocation.SetValueAndForceNotify(CurrentLocation);
        }
        
        /// <summary>
        /// Steps right, stops at the last index, and notifies even when already there.
        /// </summary>
        public void IncreaseCurrentLocationIndex()
        {
            previousIndex = currentIndex;
            currentIndex++;

            if (currentIndex >= _locationsReactiveProperty.Value.Count)
                currentIndex = _locationsReactiveProperty.Value.Count - 1;

            _currentLocation.SetValueAndForceNotify(CurrentLocation);
        }

        public List<LocationItemInfo> Locations => _locationsReactiveProperty.Value;

        /// <summary>
        /// Keeps only enabled locations, sorted by ascending Position, and drops any whose Position
        /// has no asset entry; server positions 1, 2 and 4 with 2 disabled become two entries at
        /// indices 0 and 1.
        /// </summary>
        public void SetLocations(List<Location> list)
        {
            var infos = new List<LocationItemInfo>();

            var availabeLocations = list.Where(x => x.Enabled).OrderBy(x => x.Position).ToList();
            
            for (var i = 0; i < availabeLocations.Count; i++)
            {
                var location = availabeLocations[i];
                
                if (locationsConfig.LocationAssetsByPosition(location.Position) == null)
                    continue;

                var locationInfo = new LocationItemInfo();
                
                locationInfo.Dto = location;

                // Background takes the asset entry's background sprite and Inner takes its
                // foreground sprite.
                locationInfo.Background = locationsConfig.LocationAssetsByPosition(location.Position).background;
                locationInfo.Inner = locationsConfig.LocationAssetsByPosition(location.Position).foreground;

                infos.Add(locationInfo);
            }

            // Selection resets to the first location each time the list is rebuilt.
            currentIndex = 0;

            _currentLocation.SetValueAndForceNotify(CurrentLocation);

            _locationsReactiveProperty.SetValueAndForceNotify(infos);
        }

        /// <summary>
        /// Matches progress entries to locations by server Id; locations with no entry keep their
        /// previous progress, and keys with no location are ignored.
        /// </summary>
        public void SetLocationsRewardsProgress(Dictionary<string, int> progress)
        {
            if(_locationsReactiveProperty.Value == null)
                return;

            foreach (var locationInfo in _locationsReactiveProperty.Value)
            {
                var locationId = locationInfo.Dto.Id;

                foreach (var progressPair in progress)
                {
                    if (progressPair.Key == locationId)
                    {
                        locationInfo.UpdateRewardProgress(progressPair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first location flagged as tutorial; when none exists IndexOf(null) returns
        /// -1, so the selected location becomes null.
        /// </summary>
        public void SetTutorialLocation()
        {
            var tutorialLocation = _locationsReactiveProperty.Value.FirstOrDefault(location => location.IsTutorial());

            currentIndex = _locationsReactiveProperty.Value.IndexOf(tutorialLocation);
            
            _currentLocation.SetValueAndForceNotify(CurrentLocation);
        }

        /// <summary>
        /// Only each location's first reward is compared, so a reward listed later in a location
        /// does not match.
        /// </summary>
        public LocationItemInfo GetLocationInfoByRewardId(string rewardId)
        {
            var locations = _locationsReactiveProperty.Value;

            if (locations == null) return null;

            return locations.FirstOrDefault(location =>
            {
                if (location == null || location.Dto == null || location.Dto.Rewards == null) return false;

                var rewardItem = location.Dto.Rewards.FirstOrDefault();

                return rewardItem != null && rewardItem.ItemId == rewardId;
            });
        }

        /// <summary>
        /// Walks locations from index 0 and keeps the last one in an unbroken run the user can
        /// enter: it has an entrance fee, its unlock level is at most the user's level, and coins
        /// strictly exceed the fee. Example: fees 100, 500 and 2000, all unlocked, with 600 coins
        /// gives index 1. The first failure stops the walk, and if location 0 fails the index stays
        /// 0.
        /// </summary>
        public void SelectEligibleLocation(SkUserProfile user)
        {
            if (_locationsReactiveProperty.Value != null && _locationsReactiveProperty.Value.Any())
            {
                decimal coins = user.GetCoins();
                int selectedIndex  = 0;
                int userLevel = user.Progress.UserLevel.Level;
                
                for(int i = 0; i < _locationsReactiveProperty.Value.Count; i++)
                {
                    var dto = _locationsReactiveProperty.Value[i].Dto;
                    var entranceFee = dto.EntranceFee.FirstOrDefault();
                    if (entranceFee != null && dto.UnlockingLevel <= userLevel &&
                        coins > dto.EntranceFee.FirstOrDefault().Amount)
                    {
                        selectedIndex = i;
                    }
                    else
                    {
                        break;
                    }
                }

                currentIndex = selectedIndex;
                _currentLocation.SetValueAndForceNotify(CurrentLocation);
            }
        }

        /// <summary>
        /// True only for a location the user's level has reached, whose unlock level is above 1 so
        /// starting locations never animate, and whose Id is not yet recorded as animated.
        /// </summary>
        public bool IsNeedToPlayUnlockAnimationForLocation(LocationItemInfo location, UsersModel usersModel)
        {
            bool isUnlocked = location.Dto.UnlockingLevel <= usersModel.CurrentUser.Value.Progress.UserLevel.Level;
            if ( isUnlocked && location.Dto.UnlockingLevel > 1 && !IsUnlockAnimationPlayedForLocation(location.Dto.Id, usersModel))
                return true;

            return false;
        }

        /// <summary>
        /// Looks for the Id in the user's custom list of locations whose unlock animation was
        /// played; a missing list counts as not played.
        /// </summary>
        public bool IsUnlockAnimationPlayedForLocation(string locationId, UsersModel usersModel)
        {
            var customSettings = usersModel.CurrentUser.Value.Progress.Custom;
            if(customSettings.locationsIdsUnlockedAnimationPlayed != null)
            {
                var found = customSettings.locationsIdsUnlockedAnimationPlayed.FirstOrDefault(locId => locId == locationId);
                return found == null ? false : true;
            }

            return false;
        }

        /// <summary>
        /// Matches by server Id rather than by reference; an unmatched location yields 0, the same
        /// as the first location.
        /// </summary>
        public int GetLocationIndex(LocationItemInfo location)
        {
            for (int i = 0; i < Locations.Count; ++i)
            {
                if (Locations[i].Dto.Id == location.Dto.Id)
                {
                    return i;
                }
            }
            return 0;
        }

        public void SelectEligibleLocationForLocationUnlock(LocationItemInfo location)
        {
            currentIndex = GetLocationIndex(location);   
            // Notifies with the passed object itself, not with the list entry at the found index.
            _currentLocation.SetValueAndForceNotify(location);
        }
        
        /// <summary>
        /// Returns null, not an empty list, when locations were never set.
        /// </summary>
        public List<LocationItemInfo> LocationsToPlayUnlockAnim(UsersModel usersModel)
        {
            if(Locations != null)
                return Locations.Where(
                location => IsNeedToPlayUnlockAnimationForLocation(location, usersModel)).ToList();

            return null;
        }
    }

    /// <summary>
    /// Pairs a server location record with its art sprites and the player's reward progress for
    /// that location.
    /// </summary>
    public class LocationItemInfo
    {
        public Location Dto;
        
        public Sprite Background;
        public Sprite Inner;

        private int _currentRewardProgress = 0;

        public int CurrentRewardProgress => _currentRewardProgress;

        /// <summary>
        /// Only the presence of the key counts; its value is not read.
        /// </summary>
        public bool IsComingSoon()
        {
            if(Dto.CustomFields != null && Dto.CustomFields.ContainsKey("coming_soon"))
                return true;

            return false;
        }

        /// <summary>
        /// Same key-presence rule as IsComingSoon; SetTutorialLocation relies on it.
        /// </summary>
        public bool IsTutorial()
        {
            if(Dto.CustomFields != null && Dto.CustomFields.ContainsKey("is_tutorial"))
                return true;

            return false;
        }

        public bool IsClosedByBalance(decimal coins)
        {
            return false;
        }

        /// <summary>
        /// Called from SetLocationsRewardsProgress; until then progress stays 0.
        /// </summary>
        public void UpdateRewardProgress(int newProgressValue)
        {
            _currentRewardProgress = newProgressValue;
        }
    }
}
