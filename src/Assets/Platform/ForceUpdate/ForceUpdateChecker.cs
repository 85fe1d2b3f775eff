/*
 * Watches web responses for a "Force-Update" header. On the first flagged response, it fetches
 * update info from the API's application/CheckForUpdates endpoint. It then offers the update in
 * one of two ways. A status code other than 200 on the flagged response gives a mandatory alert
 * that cannot be dismissed. A 200 gives an optional dialog, limited by a cooldown timestamp kept
 * in PlayerPrefs. Once the fetch has started, isCheckRequestSent makes every later call skip the
 * header check and return false.
 */
#region Usings

using System;
using Assets.Platform.Common;
using Newtonsoft.Json;
using Assets.Platform.WebApi.Core;
using UnityEngine;
using UniRx;
using Assets.Platform.WebApi;

#endregion Usings

namespace Assets.Platform.ForceUpdate {
    public class ForceUpdateChecker {
        private const string NextForceUpdateSuggestion = "next_force_update_suggestion";

        private UpdateInfoViewModel updateInfo;
        private bool isCheckRequestSent;

        public ForceUpdateChecker() {
        }

        /// <summary>
        /// Compares the current UTC seconds with the stored time of the next allowed suggestion;
        /// with no stored key the default 0 makes a suggestion available at once.
        /// </summary>
        private bool IsSuggestionToUpdateAvailable {
            get {
                var nextUpdateSeconds = PlayerPrefs.GetFloat(NextForceUpdateSuggestion, 0);
                var nowSeconds = PlatformTools.TotalSeconds(DateTime.UtcNow);
                Debug.Log(("nextUpdateSeconds = " + nextUpdateSeconds + " nowSeconds=" + nowSeconds).ToColorWhite());

                return nowSeconds > nextUpdateSeconds;
            }
        }

        private void SuggestUpdate(bool isMandatory) {
            if (isMandatory) {
                // The button handler opens the update URL and then shows the same alert again, so
                // the mandatory popup reappears after every press.
                SystemPopup.Alert(updateInfo.Title, updateInfo.Description, updateInfo.UpdateBottonText, () => {
                    PressYes();
                    SuggestUpdate(true);
                });
            }
            else {
                if (IsSuggestionToUpdateAvailable) {
                    // The cooldown is written as soon as the dialog is shown, not when a button is
                    // pressed: with a one-day cooldown stored at now = 1000 s, the next dialog is
                    // possible only after 87400 s.
                    SystemPopup.Dialog(updateInfo.Title, updateInfo.Description,
                        updateInfo.UpdateBottonText, updateInfo.CloseButtonText,
                        PressYes,
                        PressNo
                    );
                    //На случай, если там кнопка - закрыыть и мы не подняли форс-апдейт
                    PlayerPrefs.SetFloat(NextForceUpdateSuggestion,
                        (float) updateInfo.CooldownPeriod.TotalSeconds + PlatformTools.TotalSeconds(DateTime.UtcNow));
                }
            }
        }

        private void PressYes() {
            Debug.Log(("[ForceUpdateManager] TRY OPEN URL:" + updateInfo.UpdateUrl).ToColorWhite());
            Application.OpenURL(updateInfo.UpdateUrl);
        }


        private void PressNo() {
            Debug.Log("[ForceUpdateManager] Update suggestion ignored...");
        }

        /// <summary>
        /// The result is true only for the first response carrying the header whose status code is
        /// not 200.
        /// </summary>
        public bool IsNeedForceUpdate(WWW request) {
            var needForceUpdate = false;
            var code = 0;
            if (!this.isCheckRequestSent && request.responseHeaders != null &&
                request.responseHeaders.ContainsKey("Force-Update")) {
                // code stays 0 unless the header is found; the subscription lambda reads it later
                // to choose mandatory or optional.
                code = request.GetResponseCode();
                if (updateInfo == null) {
                    this.isCheckRequestSent = true;
                    // Failures are retried up to three times, three seconds apart; if all of them
                    // fail, only an error is logged and updateInfo stays null.
                    ObservableWWW.GetWWW(WebApiConfig.Instance.ApiUrl + "application/CheckForUpdates",
                            HttpProxy.ComputeHeaders(null))
                        .OnErrorRetry((Exception exc) => {
                                Debug.LogError("GetWWW Exception url=" + WebApiConfig.Instance.ApiUrl + "application/CheckForUpdates " + exc);
                            },
                            3, TimeSpan.FromSeconds(3)).Select(
                            www => {
                                // The response body is parsed as JSON into an UpdateInfoViewModel.
                                var resp = JsonConvert.DeserializeObject<UpdateInfoViewModel>(www.text);
                                return resp;
                            }).Subscribe(resp => {
                                updateInfo = resp;
                                SuggestUpdate(code != 200);
                            }, (err) => {
                                Debug.LogError("Can't make CheckForUpdates. " + err);
                            });
                }
                else {
                    SuggestUpdate(code != 200);
                }

                needForceUpdate = true;
            }

            Debug.Log((request.url + " CODE:" + request.GetResponseCode() + " isDone=" + request.isDone +
                       " bytesDownloaded=" + request.bytesDownloaded + " isNeedForceUpdate=" + needForceUpdate)
                .ToColorBlack());
            // Example: a flagged response with code 426 returns true; with code 200 it returns
            // false, although the optional dialog may still appear once the info arrives.
            return needForceUpdate && (code != 200);
        }
    }
}
