/*
 * Keeps an ordered list of name/value pairs for a player stats window. Callers clear it with
 * ResetList, append entries with AddItem, then read them back by index up to GetItemsCount.
 */
using System.Collections.Generic;


namespace Assets.Scripts.Models.Common
{
    public class PlayerStatsListItemInfo
    {
        public string Name;
        public string Value;
    }
    
    public class PlayerStatsWindowModel
    {
        private List<PlayerStatsListItemInfo> _playerStatsList = new List<PlayerStatsListItemInfo>();
        
        public PlayerStatsWindowModel()
        {
        }

        public void ResetList()
        {
            _playerStatsList = new List<PlayerStatsListItemInfo>();
        }

        public void AddItem(PlayerStatsListItemInfo item)
        {
            _playerStatsList.Add(item);
        }

        public PlayerStatsListItemInfo GetItemByIndex(int index)
        {
            // Indexes the list directly, so any index outside 0 to count minus 1 throws
            // ArgumentOutOfRangeException.
            return _playerStatsList[index];
        }
    
        public int GetItemsCount()
        {
            return _playerStatsList.Count;
        }
    }
}
