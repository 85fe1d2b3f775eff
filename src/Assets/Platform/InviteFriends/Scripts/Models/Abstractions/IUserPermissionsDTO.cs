/*
 * Contracts for a user's permission list: each entry pairs a FaceBookPermission with its
 * PermissionStatus, and the DTO exposes the entries as a sequence.
 */
using System.Collections.Generic;
using Assets.Platform.Facebook.Scripts;

namespace Assets.Platform.InviteFriends.Scripts.Models.Abstractions
{
    public interface IUserPermissionsDTO
    {
        IEnumerable<IUserPermission> Permissions { get; }
    }

    public interface IUserPermission
    {
        FaceBookPermission Permission { get; }
        PermissionStatus Status { get; }
    }
}
