/*
 * Plain data record for a selectable pet avatar: identity, inventory and selection flags, its
 * type, the level that unlocks it and a mapping string.
 */
using Assets.Scripts.WebApi.Models;
using Model;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.Models.PetSelection
{
	public class PetAvatarInfo
	{
		public enum AvatarType
		{
			Ring,
		}
		
		public enum AvatarState
		{
			Normal,
			Sad,
			Happy
		}
		
		public string id;
		public string name;
		
		public bool isInInventory;
		public bool isSelected;
		
		public AvatarType type;
		public int unlockLevel;
		public string AvatarToCmsMap;
	}
}
