using Assets.Scripts.Models.Lobby;
using Assets.Scripts.View.Windows.PetSelection;
using UnityEngine;

public class LocalSettingsHolder : MonoBehaviour
{
    // must serialize all settings to assign in editor:
    [SerializeField] private PetAvatarAssetConfig petAvatarAssetConfig;
    [SerializeField] private LocationsAssetConfig locationsAssetConfig;
    
    void Start()
    {
    }
}
