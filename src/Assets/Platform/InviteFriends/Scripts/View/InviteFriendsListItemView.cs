/*
 * List cell for the invite list: rows come from the injected invite model by index, and the row
 * toggle marks the friend at CurrIndex selected or deselected.
 */
namespace Assets.Platform.InviteFriends.Scripts.View
{
	using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
	using Zenject;

	public class InviteFriendsListItemView : BaseFriendsListItemView
	{
		[Inject]
		private IFBFriendsModel _fbFriendsModel;

		protected override IFBFriendModel GetFriendModelByIndex(int index)
		{
			return this._fbFriendsModel.GetFriendModelByIndex(index);
		}

		protected override void OnSelectToggleChanged(bool val)
		{
			this._fbFriendsModel.MarkAsSelectedOrDeselectedByIndex(this.CurrIndex, val);
		}
	}
}
