/*
 * Holds the item catalog and the player's inventory as reactive properties, which SetData replaces
 * together. It also answers lookups over the catalog: a booster's item id, the coins item id, and
 * whether an item carries the pet avatar label.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.WebApi.DTO;
using UniRx;

namespace Assets.Scripts.Models.Common
{
	public class ItemsModel : Model.ModelBase
	{
		public static readonly string Pet_Avatar_Label = "pet_avatar";

		private ReactiveProperty<List<ItemViewModel>> allItems = new ReactiveProperty<List<ItemViewModel>>();
		public IReadOnlyReactiveProperty<List<ItemViewModel>> AllItems
		{
			get { return allItems; }
		}

		private ReactiveProperty<List<InventoryItem>> inventoryItems = new ReactiveProperty<List<InventoryItem>>();
		public IReadOnlyReactiveProperty<List<InventoryItem>> InventoryItems
		{
			get { return inventoryItems; }
		}

		/// <summary>
		/// Matches the enum value's name against catalog item names and returns the first match's
		/// Id, or null when nothing matches.
		/// </summary>
		public string GetBoosterItemId(Model.BoosterType type)
		{
			var name = type.ToString();
			var outItems = allItems.Value.Where(x => x.Name.Equals(name)).ToArray();
			if (outItems.Length > 0)
				return outItems[0].Id;

			return null;
		}

		public string GetCoinsItemId()
		{
			// Indexes the first match directly, so a catalog with no item named Coins throws here
			// instead of returning null.
			var select = allItems.Value.Select(x => x).Where(x => x.Name.Equals("Coins"));
			var coinsItemId = select.ToArray()[0].Id;
			return coinsItemId;
		}

		public void SetData(List<ItemViewModel> allItems, List<InventoryItem> inventoryItems)
		{
			this.allItems.Value = allItems;
			this.inventoryItems.Value = inventoryItems;
		}
		
		// Check item with avatar label contains in all items
		public bool IsAvatarItem(string itemId)
		{
			return allItems.Value.Where(
				       item => item.Id == itemId && item.Labels.Where(
					       label => label.Name == Pet_Avatar_Label).Count() > 0).Count() > 0;
		}
	}
}
