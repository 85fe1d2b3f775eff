/*
 * Keeps the full invitable-friend list alongside a filtered view of it for the search bar. Init
 * replaces the full list and then reapplies the last search pattern. Sort rebuilds the filtered
 * list, publishes its count and selected count, and forces a collection notification. Index-based
 * access and selection always refer to positions in the filtered list, while SelectedFriends reads
 * the full list.
 */
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Assets.Platform.InviteFriends.Scripts.Models
{
    public class FBFriendsModel : IFBFriendsModel
    {
        private readonly ReactiveProperty<int> _count = new ReactiveProperty<int>();
        private readonly ReactiveProperty<int> _selectedCount = new ReactiveProperty<int>();
        /// <summary>
        /// Emits the filtered list itself. The same reference is sent each time, which is why Sort
        /// forces notification.
        /// </summary>
        private readonly ReactiveProperty<IEnumerable<IFBFriendModel>> _onCollectionChanged = new ReactiveProperty<IEnumerable<IFBFriendModel>>();

        private readonly List<FBFriendModel> _allFriends = new List<FBFriendModel>();
        private readonly List<FBFriendModel> _sortedFriends = new List<FBFriendModel>();
        /// <summary>
        /// Kept so that Init can reapply the search after the friends are reloaded.
        /// </summary>
        private string _currentSortPattern;

        public FBFriendsModel()
        {
        }

        public IReadOnlyReactiveProperty<IEnumerable<IFBFriendModel>> OnCollectionChanged => _onCollectionChanged;

        public IReadOnlyReactiveProperty<int> Count => _count;

        public IReadOnlyReactiveProperty<int> SelectedCount => _selectedCount;

        /// <summary>
        /// Friends hidden by the search are still returned if they are selected. Entries with an
        /// empty id are dropped.
        /// </summary>
        public IEnumerable<string> SelectedFriends => _allFriends
            ?.Where(f => f != null && f.IsSelected.Value && !string.IsNullOrEmpty(f.Id.Value))
            ?.Select(f => f.Id.Value);

        public void Init(IInviteFriendsDTO friends)
        {
            // Null input keeps the previous friends and skips re-sorting.
            if (friends == null || friends.Friends == null) return;

            _allFriends.Clear();
            foreach (var item in friends.Friends)
            {
                _allFriends.Add(new FBFriendModel(item));
            }

            Sort(_currentSortPattern);
        }

        /// <summary>
        /// Despite the name, the list order is kept. Only entries whose name contains the pattern,
        /// ignoring case, stay, so "an" keeps both "Anna" and "Dan". A null or empty pattern keeps
        /// everyone.
        /// </summary>
        public void Sort(string sorter)
        {
            _currentSortPattern = sorter;
            _sortedFriends.Clear();
            if (string.IsNullOrEmpty(_currentSortPattern))
            {
                _sortedFriends.AddRange(_allFriends);
            }
            else
            {
                foreach (var item in _allFriends)
                {
                    if (item != null && item.FullName != null)
                    {
                        var name = item.FullName.Value;
                        if (!string.IsNullOrEmpty(name) && name.IndexOf(_currentSortPattern, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            _sortedFriends.Add(item);
                        }
                    }
                }
            }

            _count.Value = _sortedFriends.Count;
            // Counts only visible friends, so a search can show 2 selected while more are selected
            // overall.
            _selectedCount.Value = _sortedFriends.Count(x => x.IsSelected.Value);
            // SetValueAndForceNotify makes subscribers hear every re-filter even though the value
            // is the same list object each time.
            _onCollectionChanged.SetValueAndForceNotify(_sortedFriends.Cast<IFBFriendModel>());
        }

        public IFBFriendModel GetFriendModelByIndex(int index)
        {
            return _sortedFriends[index];
        }

        public void MarkAsSelectedOrDeselectedByIndex(int index, bool isSelected)
        {
            // An index at or past the filtered count is ignored.
            if (index < _sortedFriends.Count)
            {
                _sortedFriends[index].SelectOrDeselect(isSelected);
                _selectedCount.Value = _sortedFriends.Count(x => x.IsSelected.Value);
            }
        }

        public void MarkAsSelectedOrDeselectedAll(bool isSelected)
        {
            foreach (var item in _sortedFriends)
            {
                item.SelectOrDeselect(isSelected);
            }
            // Set directly rather than recounted, because every visible item now has the same
            // state.
            _selectedCount.Value = isSelected ? _sortedFriends.Count : 0;
        }
    }
}
