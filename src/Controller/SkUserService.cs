/*
 * Game-specific user service that adds an authenticated request to set the profile's active avatar
 * by item id.
 */
using Assets.Platform.WebApi;
using Assets.Scripts.WebApi.Models;
using Newtonsoft.Json;
using UnityEngine;

namespace Controller
{
    public class SkUserService : UserService<SkUserProfile, SkCustomSettings>
    {
        public void SetActiveAvatar(string avatarItemId)
        {
            RequestAuthObservable("userProfile/setActiveAvatar", avatarItemId);
        }
    }
}
