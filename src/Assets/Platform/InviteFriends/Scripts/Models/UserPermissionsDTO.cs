/*
 * Maps permission entries, given as name and status strings, to FaceBookPermission and
 * PermissionStatus enums. Strings that fail to parse map to the invalid member. HasPermission
 * answers true only when some entry has the requested permission with the granted status, and
 * false for a null DTO or a null list.
 */
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Platform.InviteFriends.Scripts.Models
{
    public class UserPermissionsDTO : IUserPermissionsDTO
    {
        public List<UserPermission> Data { get; set; }

        /// <summary>
        /// Null when Data is null, and HasPermission treats that as false.
        /// </summary>
        IEnumerable<IUserPermission> IUserPermissionsDTO.Permissions => Data?.Cast<IUserPermission>();
    }

    public class UserPermission : IUserPermission
    {
        public string Permission { get; set; }
        public string Status { get; set; }

        FaceBookPermission IUserPermission.Permission => PlatformTools.TryParseEnum<FaceBookPermission>(Permission, out var result) ? result : FaceBookPermission.invalid;

        PermissionStatus IUserPermission.Status => PlatformTools.TryParseEnum<PermissionStatus>(Status, out var result) ? result : PermissionStatus.invalid;
    }

    public static class PermissionExtention
    {
        public static bool HasPermission(this IUserPermissionsDTO @this, FaceBookPermission value)
        {
            if (@this != null)
            {
                // If an entry has the right permission but a status other than granted, it does
                // not count.
                return @this.Permissions?.Any(p => p.Permission == value && p.Status == PermissionStatus.granted) ?? false;
            }
            return false;
        }
    }
}
