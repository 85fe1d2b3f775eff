/*
 * Shows or hides Content as ConnectionManager.HttpAlertActive changes, but only once PlatformMain
 * reports that the loader is destroyed. Zenject must inject both services through Construct before
 * Start subscribes.
 */
using System;
using Assets.Platform.WebApi;
using UniRx;
using UnityEngine;
using Zenject;

namespace Assets.Platform.ConnectionIssues.Sources
{
    public class NoConnectionHolder : MonoBehaviour
    {
        [SerializeField]  public       GameObject Content;
        [SerializeField]  public   GameObject DimmLayer;
        [SerializeField]  public       GameObject Spinner;

        private PlatformMain      platformMain;
        private ConnectionManager connectionManager;

        [Inject]
        public void Construct(PlatformMain platformMain, ConnectionManager connectionManager)
        {
            this.platformMain = platformMain;
            this.connectionManager = connectionManager;
        }

        private void Start()
        {
            connectionManager.HttpAlertActive.Subscribe(isActive =>
            {
                // The loader state is read at each emission. An alert change that arrives while
                // the loader still exists is dropped, and Content keeps its old state until the
                // next emission.
                if (platformMain.IsLoaderDestroyed.Value)
                {
                    Content.SetActive(isActive);
                }
            });
        }
    }
}
