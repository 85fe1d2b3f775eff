/*
 * Deactivates itself unless the platform runs in debug mode. DropState erases every PlayerPrefs
 * key, which wipes locally saved state.
 */
using Assets.Platform;
using Assets.Platform.WebApi;
using UnityEngine;
using Zenject;

public class ResetButton : MonoBehaviour
{
    [Inject] private FeaturesService _featuresService;

    void Start()
    {
        if (!FindObjectOfType<PlatformMain>().IsDebugMode)
        {
            gameObject.SetActive(false);
        }
    }

    public void DropState()
    {
        PlayerPrefs.DeleteAll();
    }
}
