/*
 * User profile with coin helpers over the currency store and free-booster helpers over the
 * inventory, plus per-location reward progress and custom settings.
 */
using Assets.Platform.WebApi.DTO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.WebApi.Models
{
    public class SkUserProfile : UserProfile<SkCustomSettings>
    {
        public const string CoinsKey = "coins";

        public string FirstName { get; set; }

        public string ActiveAvatarItemId { get; set; }


        public Dictionary<string, Int32> LocationRewardProgress { get; set; }

        public decimal GetCoins()
        {
            return GetCurrencyValue(CoinsKey);
        }

        public void ReduceCoins(decimal delta)
        {
            ReduceCurrencyValue(CoinsKey, delta);
        }

        public bool HaveFreeBooster(string id)
        {
            // True whenever an entry with the id exists, whatever its Amount.
            return Inventory.Any(x => x.ItemId == id); 
        }


        public void RemoveLocalFreeBooster(string id)
        {
            // Only the first matching entry changes: an Amount of 3 becomes 2, while an Amount of
            // 1 or less removes the entry.
            var item = Inventory.FirstOrDefault(x => x.ItemId == id);
            if (item == null)
                return;
            if (item.Amount <= 1)
                Inventory.Remove(item);
            else
                item.Amount -= 1;
        }

        public int GetCountOfFreeBooster(string id)
        {
            // Sums every matching entry, because AddLocalFreeBooster appends a new entry rather
            // than merging. Entries of 3, 1 and 1 give 5.
            var matchingItems = Inventory.Select(x => x).Where(x => x.ItemId == id).ToList();
            var total = matchingItems.Select(t => t.Amount).Sum();
            return (int)total;
        }

        public void AddLocalFreeBooster(string id)
        {
            var newItem = new InventoryItem
            {
                ItemId = id,
                Amount = 1
            };

            Inventory.Add(newItem);
        }

        public int GetLocationRewardProgressBy(string locationId)
        {
            var result = 0;
            if (LocationRewardProgress == null) return result;
            // A missing key leaves result at 0; a null locationId makes TryGetValue throw
            // ArgumentNullException.
            LocationRewardProgress.TryGetValue(locationId, out result);
            return result;
        }
    }

    public class SkCustomSettings
    {
        public string completedTutorialStep;

        public List<string> completedConditionalSteps;

        public List<string> locationsIdsUnlockedAnimationPlayed;

        public string AppVersionWhenLastRateUS;

        /// <summary>
        /// Reads DateTime.MinValue until it is set.
        /// </summary>
        public DateTime LastTimeWhenRateUS;

        public bool UserRatedUs;
    }
}
