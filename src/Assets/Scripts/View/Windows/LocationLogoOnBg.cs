/*
 * Shows or hides a single logo object on a location background through SetActiveSafe.
 */
using Assets.Platform.Common;
using UnityEngine;

namespace Assets.Scripts.View.Windows
{
    public class LocationLogoOnBg : MonoBehaviour
    {
        [SerializeField] private GameObject _logo;

        public void SetLogoVisibility(bool isVisible)
        {
            _logo.SetActiveSafe(isVisible);
        }
    }
}
