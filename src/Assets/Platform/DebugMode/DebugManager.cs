/*
 * Chooses the launch environment the app runs in and builds the build info text that DebugDisplay
 * shows. On Start it restores a launch type saved in PlayerPrefs and forces it on PlatformMain,
 * then waits for the FaceBook app link URL. If that URL carries debugmode=true and nothing is
 * forced yet, two system dialogs ask for the environment and the debug mode, and the result is
 * saved, forced and shown. IsInitedReactive turns true once a non-empty URL arrives, whether or
 * not debug mode was requested. Construct must have run before Start, since Start uses both
 * injected objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.InviteFriends.Scripts.Models;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.Core;
using UniRx;
using UnityEngine;
using Zenject;
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts;

namespace Assets.Platform.DebugMode
{
    /// <summary>
    /// Отвечает за создание дебаг интерфейса,
    /// </summary>
    public class DebugManager : MonoBehaviour
    {
        private BoolReactiveProperty _isInitedReactive = new BoolReactiveProperty(false);
        public IReadOnlyReactiveProperty<bool> IsInitedReactive => _isInitedReactive;

        private bool isLaunchTypeForced;
        
        // MODE /////////////////////////////////////////////////////////////////////
        private ELaunchType currentLaunchType;

        public bool IsLaunchTypeForced
        {
            get { return isLaunchTypeForced; }
        }

        private string buildInfo;
        public string BuildInfo { get { return buildInfo; } }

        public ELaunchType CurrentLaunchType { get { return currentLaunchType; } }

        private string cloudBuildTargetName;
        private string buildNumber;
        private PlatformMain _platformMain;
        private Facebook.Scripts.FaceBook faceBook;

        void Start()
        { 
            Debug.Log(ExtHelpers.ToColorRed("DebugManager.Start()"));
             
            // When there is no link, FaceBook pushes "NONE", so this filter still lets the
            // callback run and mark the manager inited. A reactive property hands its current
            // value to new subscribers, so a URL already known before Start is handled here at
            // once, before the saved launch type below is read.
            faceBook.AppUrlReactive.Where((string x) => !string.IsNullOrEmpty(x)).Subscribe((string url) =>
            {
                Debug.Log("DebugManager.AppUrlReactive=" + url + " this.isLaunchTypeForced=" + isLaunchTypeForced);
                if (!isLaunchTypeForced)
                {
                    OnDebugMode(url); 
                }
                _isInitedReactive.SetValueAndForceNotify(true);  
            });
            
            // GetInt returns 0 when the key was never saved, so the type read then is whichever
            // ELaunchType member has the value 0. Any stored type other than Prod marks the launch
            // type as forced, which also stops the URL handler from asking again.
            currentLaunchType = (ELaunchType) PlayerPrefs.GetInt("ForcedLaunchType");
            if (currentLaunchType != ELaunchType.Prod)
            {
                isLaunchTypeForced = true;
                _platformMain.ForceLaunchType(currentLaunchType);
            }
            // DEBUG LABEL //////////////////////////////////////////////////////////////
            UpdateBuildInfo();

            LaunchTrackingService.Instance.Report("app_start");

        }

        public void OnDebugMode(object value)
        {
            Debug.Log(ExtHelpers.ToColorRed("DebugManager OnDebugMode.value=" + value.ToString()));

            // Ordinal substring test: the flag can appear anywhere in the URL, such as its query
            // string, but its case must match exactly.
            if( value.ToString().IndexOf("debugmode=true", System.StringComparison.Ordinal) >= 0 ) {
                if (!isLaunchTypeForced)
                {
                    // Set before the dialogs open, so a second URL that arrives while they are
                    // shown logs the message below instead of opening another pair of dialogs.
                    isLaunchTypeForced = true;
                    AskForEnvironment((env) =>
                    {
                        AskForDebugMode((isDebug) =>
                        {
                            if (isDebug)
                            {
                                // Combines the two answers: DEV plus Enable gives DevDebug, PROD
                                // plus Enable gives ProdDebug, and Disable keeps Dev or Prod as
                                // chosen.
                                if (env == ELaunchType.Dev) { env = ELaunchType.DevDebug; }
                                else
                                {
                                    env = ELaunchType.ProdDebug;
                                }
                            }

                            currentLaunchType = env;
                            // Saved so that the next Start restores and forces this type without
                            // asking.
                            PlayerPrefs.SetInt("ForcedLaunchType", (int)currentLaunchType);
                            _platformMain.ForceLaunchType(currentLaunchType);
                            UpdateBuildInfo();
                        });
                    });
                }
                else
                {
                    Debug.Log(ExtHelpers.ToColorRed("[DebugManager] ForcedLaunchType already on!"));
                }
            }
        }

        private void AskForEnvironment(System.Action<ELaunchType> answer)
        {
            SystemPopup.Dialog("Choose environment",
                "Please note, that Your choise will be saved, and if You want run as normal, You should reinstall app.",
                "DEV", "PROD", () =>
                {
                    answer.Invoke(ELaunchType.Dev);

                }, () =>
                {
                    answer.Invoke(ELaunchType.Prod);
                });
        }

        [Inject]
        public void Construct(PlatformMain platformMain, Facebook.Scripts.FaceBook faceBook) {
            _platformMain = platformMain;
              this.faceBook = faceBook;
       }

        private void AskForDebugMode(System.Action<bool> answer)
        {
            SystemPopup.Dialog("Debug mode",
                "Please note, that Your choise will be saved, and if You want run as normal, You should reinstall app.",
                "Enable", "Disable", ()=>{
                answer.Invoke(true);
                    
            }, ()=>{
                 answer.Invoke(false);
            });
        } 

        /// <summary>
        /// Rebuilds buildInfo from scratch on each call. With a manifest holding
        /// cloudBuildTargetName "android" and buildNumber "42" and a Dev launch type, the text
        /// becomes "Build android #42 [Dev]" followed by a space and the API URL. Without the
        /// manifest, the name and number are left out, giving "Build  [Dev]" plus the URL.
        /// </summary>
        private void UpdateBuildInfo()
        {
            buildInfo = "Build ";
            TextAsset ta = Resources.Load("UnityCloudBuildManifest.json") as TextAsset;

            var dict = ta ? SRF.Json.Deserialize(ta.text) as Dictionary<string, object> : null;
            if (dict != null)
            {
                foreach (var kvp in dict)
                {
                    // Null values are skipped and keys other than the two below are ignored. If a
                    // later manifest lacks either key, its field keeps the value from an earlier
                    // call.
                    if (kvp.Value == null) continue;
                    var value = kvp.Value.ToString();
                    Debug.Log("kvp.Key= " + kvp.Key + " kvp.Value=" + kvp.Value); 
                    switch (kvp.Key)
                    {
                        case "cloudBuildTargetName":
                            cloudBuildTargetName = value;
                            break;
                        case "buildNumber":
                            buildNumber = value;
                            break;
                    }
                }
                buildInfo = "Build " + cloudBuildTargetName + " #" + buildNumber;
            }

            buildInfo += " [" + currentLaunchType.ToString() + "]";
            buildInfo += " " + WebApiConfig.Instance.ApiUrl;

            Debug.Log(ExtHelpers.ToColorMagenta("[DebugManager.UpdateBuildInfo] Application.bundleIdentifier=" + Application.identifier));
            Debug.Log(ExtHelpers.ToColorMagenta("[DebugManager.UpdateBuildInfo] WebApiConfig.ApiUrl=" + WebApiConfig.Instance.ApiUrl));
            Debug.Log(ExtHelpers.ToColorMagenta("[DebugManager.UpdateBuildInfo] this.buildInfo=" + buildInfo));
        }
         
    }
}
