/*
 * Debug-only button. It deactivates itself unless the platform is in debug mode, and otherwise
 * shows the assigned view when clicked.
 */
using Assets.Platform;
using Assets.Platform.WebApi;
using UnityEngine;
using UnityEngine.UI;
using View;
using Zenject;
 
[RequireComponent(typeof(Button))]
public class ShowViewButton : MonoBehaviour
{
    [Inject] private FeaturesService _featuresService;

    /// <summary>
    /// Assigned in the inspector. The click handler calls Show on it directly.
    /// </summary>
    public ViewBase View;

    void Start()
    {
        if (!FindObjectOfType<PlatformMain>().IsDebugMode)
        {
            gameObject.SetActive(false);
        }

        var button = GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            View.Show();
        });
    }
}
