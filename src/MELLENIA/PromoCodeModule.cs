/*
 * Asks the server for a promo code after a game ends with a positive score and, if one comes back,
 * shows a popup with it. The request is asynchronous. Its handler logs failures and otherwise
 * schedules the popup 1.3 seconds later through a coroutine helper.
 */
using MELLENIA.Analytics;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA
{
    [System.Serializable]
    public class PromoCodeData
    {
        public PromoCodeData() {}

        public string Code { get; set; }
        public string Url { get; set; }
    }

    public class PromoCodeModule : Singleton<PromoCodeModule>
    {
        public void HandleGameResult(string bundleId, int score)
        {
            // Scores of zero or below never reach the server.
            if (score > 0)
            {
                ServerConnection.Instance.GetPromoCode(bundleId, score, GetPromoCodeHandler);
            }
        }

        private void GetPromoCodeHandler(IOperationResult<PromoCodeData> result)
        {
            if (!result.Success)
            {
                Debug.LogWarning(result.ErrorException);
                return;
            }

            ShowPopupDelayed(1.3f, result.Result);
        }

        private void ShowPopup(PromoCodeData data)
        {
            // The PromoCode popup receives a localized title and message, plus the server's code
            // data under the data key.
            var args = new Dictionary<string, object>
            {
                { "title", Localization.Instance.Get("promoCodePopupTitle") },
                { "messageDescOnly", Localization.Instance.Get("promoCodePopupMessage")},
                { "data", data}
            };
            GUISystem.Instance.ShowPopup("PromoCode", args);
        }

        private IEnumerator InvokeDelayed(float delay, System.Action action)
        {
            yield return new WaitForSeconds(delay);
            // The action runs on the frame the wait ends. It shows the data object the server
            // returned, captured when the delay was scheduled.
            action();
        }

        private void ShowPopupDelayed(float delay, PromoCodeData data)
        {
            CoroutineHelper.StartCorotine(
                InvokeDelayed(delay, () => { ShowPopup(data); })
            );
        }
    }
}
