/*
 * Reactive wrapper around one friend's id, display name, avatar URL and selection flag, built from
 * an IFBFriendDTO so list item views can bind to it.
 */
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using UniRx;

namespace Assets.Platform.InviteFriends.Scripts.Models
{
    public class FBFriendModel : IFBFriendModel
    {
        private readonly ReactiveProperty<string> _id = new ReactiveProperty<string>();
        private readonly ReactiveProperty<string> _fullName = new ReactiveProperty<string>();
        private readonly ReactiveProperty<string> _iconURL = new ReactiveProperty<string>();
        private readonly ReactiveProperty<bool> _isSelected = new ReactiveProperty<bool>();

        public FBFriendModel(IFBFriendDTO data)
        {
            Update(data);
        }

        public IReadOnlyReactiveProperty<string> Id => _id;

        public IReadOnlyReactiveProperty<string> FullName => _fullName;

        public IReadOnlyReactiveProperty<string> IconURL => _iconURL;

        public IReadOnlyReactiveProperty<bool> IsSelected => _isSelected;

        /// <summary>
        /// A null DTO leaves the id, name and URL as they were but still resets selection. Every
        /// friend therefore starts out selected, including on refresh.
        /// </summary>
        public void Update(IFBFriendDTO data)
        {
            if (data != null)
            {
                _id.Value = data.Id;
                _fullName.Value = data.Name;
                _iconURL.Value = data.PictureUrl;
            }
            _isSelected.Value = true;
        }

        /// <summary>
        /// Only the selection flag changes, and subscribers such as the list item toggle are
        /// notified.
        /// </summary>
        public void SelectOrDeselect(bool isSelected)
        {
            _isSelected.Value = isSelected;
        }
    }
}
