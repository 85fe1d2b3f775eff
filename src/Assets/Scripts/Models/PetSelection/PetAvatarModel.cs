/*
 * Builds the list of ring-avatar choices from shop items, keeps the ones the asset config knows,
 * and picks a current avatar. It publishes the results through reactive properties. SetData fills
 * the shared state (`_petAvatars`, `_currentSelectedType`) that every later call reads, so it has
 * to run first. SelectAvatarType and SelectPetAvatar change that state and rebuild the visible
 * list through SortedITems. SortedITems filters by type and by a matching lobby location, then
 * orders by location position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.View.Windows.PetSelection;
using Model;
using UniRx;
using Assets.Platform.WebApi.Core;

namespace Assets.Scripts.Models.PetSelection
{
    using Lobby;

     public class PetAvatarModel : ModelBase
    {
        /// <summary>
        /// Avatars of the current type that have a lobby location, sorted by location position; the
        /// indexes taken by GetPetAvatarById and SelectPetAvatar point into this list.
        /// </summary>
        private readonly ReactiveProperty<List<PetAvatarInfo>> _selectedAvatars = new ReactiveProperty<List<PetAvatarInfo>>();
        private readonly ReactiveProperty<List<PetAvatarInfo>> _allAvatars = new ReactiveProperty<List<PetAvatarInfo>>();
        private readonly ReactiveProperty<PetAvatarInfo> _currentAvatar = new ReactiveProperty<PetAvatarInfo>();
        /// <summary>
        /// Full filtered list from the last SetData; SortedITems derives the visible list from it.
        /// </summary>
        private List<PetAvatarInfo> _petAvatars = new List<PetAvatarInfo>();
        /// <summary>
        /// Type filter used by SortedITems; kept from the previous call when SetData finds no
        /// avatar to select.
        /// </summary>
        private PetAvatarInfo.AvatarType _currentSelectedType;
        
        private LobbyModel _lobby;

        private LobbyModel LobbyModel
        {
            get
            {
                // Resolves LobbyModel from the DI container on first use and caches it for later
                // calls.
                return _lobby ?? (_lobby = SKLoaderInstaller.DiContainer.Resolve<LobbyModel>());
            }
        }
        
        public IReadOnlyReactiveProperty<PetAvatarInfo> CurrentAvatar
        {
            get { return _currentAvatar; }
        }

        public IReadOnlyReactiveProperty<List<PetAvatarInfo>> AllAvatars
        {
            get { return _allAvatars; }
        }
        
        public IReadOnlyReactiveProperty<List<PetAvatarInfo>> SelectedAvatars
        {
            get { return _selectedAvatars; }
        }
        
        /// <summary>
        /// Returns the lowest level whose Bonus list holds this item, or 0 when no level grants it;
        /// e.g. if levels 3 and 5 both list the item, the result is 3.
        /// </summary>
        private int GetUnlockLevelForItem(string itemId, Levels[] levels)
        {
            var list = levels.Where(level =>
                    level.Bonus.FirstOrDefault(item => item.ItemId == itemId) != null)
                .Select(level => level.Level).ToList();

            int minLevel = list.Count > 0 ? list.Min() : 0;

            return minLevel;
        }
        
        public void SetData(List<ItemViewModel> itemsList, string[] inventoryIds, Levels[] levels, string selectedItemId)
        {
            if (itemsList == null)
            {
                itemsList = new List<ItemViewModel>();
            }

            // Keeps items labelled "ring_avatar"; every entry is typed Ring and maps to the CMS
            // via its "avatar_type" custom field.
            var list1 = itemsList
                .Where(item => IsLabelContainsAvatar(item))
                .Select(item => new PetAvatarInfo
                {
                    id = item.Id,
                    name = item.Name,
                    isInInventory = IsItemInInventory(item.Id, inventoryIds),
                    isSelected = selectedItemId == item.Id,
                    type = PetAvatarInfo.AvatarType.Ring,
                    unlockLevel = GetUnlockLevelForItem(item.Id, levels),
                    AvatarToCmsMap = item.CustomFields.GetValue<string>("avatar_type")
                }).ToList();
            
            // Drops entries whose avatar_type is empty or not a key in PetAvatarAssetConfig.
            list1 = list1.Where(info => Singleton<PetAvatarAssetConfig>.Instance.HasKey(info.AvatarToCmsMap) && !string.IsNullOrEmpty(info.AvatarToCmsMap))
                .Select(info => info).ToList();

            var currentAvatar = list1.FirstOrDefault(x => x.isSelected);
            
            if (currentAvatar == null)
            {
               // Fallback when nothing is marked selected: owned avatars with unlock level 1 or 0
               // (no level grants them). With two or more, the second one is taken (index 1); with
               // one, that one is taken.
               var avatars = list1.Select(avatar => avatar)
                    .Where(a => a.isInInventory && GetUnlockLevelForItem(a.id, levels) <= 1)
                    .ToArray();

               if(avatars.Length > 1)
                   currentAvatar = avatars[1];
               else if(avatars.Length > 0)
                   currentAvatar = avatars[0];
               
                if (currentAvatar != null)
                    currentAvatar.isSelected = true;
            }

            // This is the same list instance as list1, so the isSelected flag set below is visible
            // through AllAvatars as well.
            _allAvatars.Value = list1;

            // If no avatar passed the filters, there is nothing to fall back to and the current
            // avatar stays null.
            if (currentAvatar == null && list1.Count > 0)
            {
                // Last fallback: the first avatar, whether owned or not.
                currentAvatar = list1[0];
                currentAvatar.isSelected = true;
            }

            if (currentAvatar != null)
                _currentSelectedType = currentAvatar.type;
            
            _petAvatars = list1;
            
            // Force-notify fires subscribers even if the value looks unchanged; the visible list
            // is published before the current avatar.
            _selectedAvatars.SetValueAndForceNotify(SortedITems());
            _currentAvatar.SetValueAndForceNotify(currentAvatar);
        }

        private List<PetAvatarInfo> SortedITems()
        {
            List<PetAvatarInfo> petAvatarInfos = _petAvatars.Where(item => item.type == _currentSelectedType).ToList();
                
            for (int i = 0; i < petAvatarInfos.Count; i++)
            {
                PetAvatarInfo avatarInfo = petAvatarInfos[i];
                // Removes avatars whose id has no lobby location; i is stepped back so the element
                // shifted into slot i after RemoveAt is not skipped.
                if (avatarInfo != null && LobbyModel.GetLocationInfoByRewardId(avatarInfo.id) == null)
                {
                    petAvatarInfos.RemoveAt(i);
                    i--;
                }
            }
                
            // Ascending by location position; an entry whose location has no Dto gets -1 and sorts
            // first.
            petAvatarInfos.Sort((item1, item2) =>
            {
                var position1 = GetAvatarPosition(item1);
                var position2 = GetAvatarPosition(item2);
                if (position1 > position2)
                {
                    return 1;
                }
                else if (position1 < position2) 
                {
                    return -1;
                }

                return 0;
            });
            return petAvatarInfos;
        }

        /// <summary>
        /// Position of the lobby location that rewards this avatar, or -1 when the location or its
        /// Dto is missing.
        /// </summary>
        private int GetAvatarPosition(PetAvatarInfo item)
        {
            LocationItemInfo locationInfo = LobbyModel.GetLocationInfoByRewardId(item.id);
            if (locationInfo == null || locationInfo.Dto == null)
            {
                return -1;
            }
            return locationInfo.Dto.Position;
        }

        private bool IsLabelContainsAvatar(ItemViewModel item)
        {
            var list = item.Labels
                .Where(label => label.Name == "ring_avatar").ToList();

            return list.Count > 0;
        }

        /// <summary>
        /// Exact, case-sensitive id match against the inventory ids.
        /// </summary>
        private bool IsItemInInventory(string id, string[] inventoryIds)
        {
            var ids = inventoryIds.Where(currentId => currentId == id).ToArray();

            return ids.Length > 0;
        }

        /// <summary>
        /// Index lookup into the visible list; returns null when the list is unset or the index is
        /// past its end.
        /// </summary>
        public PetAvatarInfo GetPetAvatarById(int index)
        {
            if (_selectedAvatars.Value != null && _selectedAvatars.Value.Count > index)
            {
                return _selectedAvatars.Value[index];
            }

            return null;
        }
        
        /// <summary>
        /// Returns the first visible avatar with this id; if none matches it falls back to the
        /// first visible avatar, and it returns null only when the list is empty or unset.
        /// </summary>
        public PetAvatarInfo FindPetAvatarById(string id)
        {
            var avatars = _selectedAvatars.Value;

            if (avatars == null || avatars.Count == 0)
                return null;

            for (int i = 0; i < avatars.Count; i++)
            {
                var avatar = avatars[i];
                if (avatar != null && avatar.id == id)
                    return avatar;
            }

            return avatars.Count > 0 ? avatars[0] : null;
        }

        /// <summary>
        /// Changes the type filter and republishes the visible list; the current avatar is left as
        /// is.
        /// </summary>
        public void SelectAvatarType(PetAvatarInfo.AvatarType selectedType)
        {
            _currentSelectedType = selectedType;
            _selectedAvatars.SetValueAndForceNotify(SortedITems());
        }
        
        /// <summary>
        /// Ignores an index past the end of the list. Otherwise it publishes that avatar as
        /// current, moves the isSelected flag to it and rebuilds the list.
        /// </summary>
        public void SelectPetAvatar(int index)
        {
            if (_selectedAvatars.Value.Count <= index) return;

            _currentAvatar.SetValueAndForceNotify(_selectedAvatars.Value[index]);

            foreach (var avatar in _petAvatars)
            {
                // Matches by id, so every entry that shares the chosen id is flagged.
                avatar.isSelected = avatar.id == _currentAvatar.Value.id;
            }
            
            _selectedAvatars.SetValueAndForceNotify(SortedITems());
        }
    }
}
