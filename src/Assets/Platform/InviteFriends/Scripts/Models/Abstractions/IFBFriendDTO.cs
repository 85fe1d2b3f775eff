namespace Assets.Platform.InviteFriends.Scripts.Models.Abstractions
{
    /// <summary>
    /// A friend as the social network or a join message gives it.
    /// </summary>
    public interface IFBFriendDTO
    {
        string Id { get; }
        string Name { get; }
        string PictureUrl { get; }
    }
}
