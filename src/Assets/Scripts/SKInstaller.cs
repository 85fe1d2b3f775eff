/*
 * Zenject installer that binds nothing; its InstallBindings only writes a launch message to the
 * log.
 */
using Assets.Platform.WebApi.Core;
using UnityEngine;
using Zenject;

namespace Assets.Scripts
{
    public class SKInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Debug.Log("KSInstaller launched".ToColorRed());
        }
    }
}
