/*
 * List cell for joined friends: rows are read from the joined-friends model by index, and the
 * selection toggle has no effect.
 */
namespace Assets.Platform.InviteFriends.Scripts.View
{
	using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
	using Zenject;

	public class JoinedFriendsListItemView : BaseFriendsListItemView
	{
		[Inject]
		private IFBJoinedFriendsModel _fbFriendsModel;

		protected override IFBFriendModel GetFriendModelByIndex(int index)
		{
			return this._fbFriendsModel.GetFriendModelByIndex(index);
		}

		/// <summary>
		/// Joined friends cannot be selected, so toggle changes are dropped.
		/// </summary>
		protected override void OnSelectToggleChanged(bool val)
		{
		}
	}
}
