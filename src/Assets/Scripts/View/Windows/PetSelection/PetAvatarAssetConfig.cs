/*
 * Keeps a serialized list of name-to-prefab pairs that lives across scene loads. It answers
 * whether a name exists and which prefab to use for a name. Lookups fall back to the entry named
 * "default".
 */
using System;
using System.Linq;
using UnityEngine;
using Assets.Platform.WebApi.Core;

namespace Assets.Scripts.View.Windows.PetSelection
{
    public class PetAvatarAssetConfig : Singleton<PetAvatarAssetConfig>
    {
        [Serializable]
        public class PetAvatarToName
        {
            public GameObject SpriteSet;
            public string name;
        }

        [SerializeField] PetAvatarToName[] petAwatars;

        public void Awake()
        {
            DontDestroyOnLoad(this);
        }

        public bool HasKey(string avatarType)
        {
            // An empty array reports no key. Otherwise the first name match decides.
            if (petAwatars != null &&  !petAwatars.Any())
            {
                return false;
            }

            return petAwatars.Any(toName => toName.name == avatarType);
        }

        /// <summary>
        /// Returns the first entry whose name equals id, else the first "default" entry, else null.
        /// Duplicate names resolve to the earliest entry.
        /// </summary>
        public GameObject GetAssetById(string id)
        {
            var avatarTypes = petAwatars.Where(avatar => avatar.name == id).ToList();

            if (avatarTypes.Count > 0)
            {
                return avatarTypes[0].SpriteSet;
            }

            var defaultTypes = petAwatars.Where(avatar => avatar.name == "default").ToList();

            if (defaultTypes.Count > 0)
            {
                return defaultTypes[0].SpriteSet;
            }

            return null;
        }
    }
}
