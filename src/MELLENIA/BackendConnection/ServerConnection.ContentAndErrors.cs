/*
 * Sends GameSparks log-event and downloadable requests for the required-update check, GUI URLs,
 * the rechallenge list, the avatars config and promo codes, and turns each response into a
 * callback or a PlayerProfile update. The update check, GUI URL and avatars requests keep their
 * callbacks in shared fields, so a second call before the first response replaces the earlier
 * callback. Promo codes instead key each callback by its own request object. IsTimeoutError
 * detects timeouts. For the update check, rechallenge list and avatars, a timeout triggers an
 * immediate resend with no limit. Other errors are logged through OnErrorOccured and mapped to a
 * fallback value or a failed result. The file also holds small helpers for profile image URLs,
 * sprite loading and a leaderboard request record.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Callbacks;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.IngameIcons;
using MELLENIA.LocalizationModule;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace MELLENIA.BackendConnection
{
    public partial class ServerConnection
    {
        private static string _syncClientDataFilePath = null;

        #region Check Required Update (Start)

        /// <summary>
        /// Both callbacks and the auth response are stored in fields before sending, because the
        /// response handler reads them later to pick one path. It calls requiredUpdateCallback when
        /// the server flags an update for this version and platform, and otherwise calls
        /// authResponseCallback with the stored authResponse. The built request is kept in
        /// _reqUpdateRequest so that a timeout can resend the same object.
        /// </summary>
        public void CheckRequiredUpdateReqeust(Action<bool, string> callback , Action<AuthenticationResponse> authResponseCallback, AuthenticationResponse authResponse)
        {
            this.requiredUpdateCallback = callback;
            this.authResponse = authResponse;
            this.authResponseCallback = authResponseCallback;
            _reqUpdateRequest = RequestBuilder.CreateRequest();
            _reqUpdateRequest.SetEventKey("isUpdateRequired");
            _reqUpdateRequest.SetEventAttribute("version", Application.version);
            _reqUpdateRequest.SetEventAttribute("platform", DefinePlatform());
            _reqUpdateRequest.Send(OnCheckRequiredUpdateResponse);
        }

        private void OnCheckRequiredUpdateResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    // A timeout resends the same stored request with no retry limit, so a server
                    // that keeps timing out keeps this loop going. Non-timeout errors are logged and
                    // authentication goes on, as when the flag is missing.
                    _reqUpdateRequest.Send(OnCheckRequiredUpdateResponse);
                    OnTimeoutOccured("OnCheckRequiredUpdateResponce", response.Errors);
                    return;
                }
                OnErrorOccured("OnCheckRequiredUpdateResponce", response.Errors);
                authResponseCallback(authResponse);
            }
            else
            {
                // A null flag and a false flag both lead to authentication; only true reaches the
                // update callback.
                bool? requiredUpdate = response.ScriptData.GetBoolean("isUpdateRequired");
                if (requiredUpdate != null && requiredUpdate == true)
                {
                    // The first argument is always true on this path, and appId is read from the
                    // same script data.
                    requiredUpdateCallback(requiredUpdate != null && requiredUpdate.Value, response.ScriptData.GetString("appId"));
                }
                else
                {
                    authResponseCallback(authResponse);
                }
            }
        }

        #endregion Check Required Update (End)

        #region Contents (Start)

        /// <summary>
        /// Only the latest callback is kept in getGuiUrlCallback, so overlapping calls with
        /// different keys all report to whichever callback was set last.
        /// </summary>
        public void GetGuiUrl(string key, Action<string> callback)
        {
            getGuiUrlCallback = callback;
            GetDownloadableRequest req = new GetDownloadableRequest();
            req.SetShortCode(key);
            req.Send(OnGetGuiUrl);
        }

        /// <summary>
        /// Success passes response.Url and any error passes string.Empty, so an empty string is the
        /// only failure signal the caller gets. With no callback set, the response is dropped.
        /// </summary>
        private void OnGetGuiUrl(GetDownloadableResponse response)
        {
            if (!response.HasErrors)
            {
                if (getGuiUrlCallback != null)
                {
                    getGuiUrlCallback(response.Url);
                }
            }
            else
            {
                if (getGuiUrlCallback != null)
                {
                    getGuiUrlCallback(string.Empty);
                }
            }
        }
        #endregion Contents (End)

        #region Friends (Start)

        /// <summary>
        /// Shape for JsonUtility: the script data JSON must carry the list under the key userList,
        /// matching the field name.
        /// </summary>
        class RechallengeListResponse
        {
            public List<PlayerFriend> userList;
        }
        public void LoadRechallengeList()
        {
            LogEventRequest req = RequestBuilder.CreateRequest();
            req.SetEventKey("getRechallengeList");
            req.Send(OnLoadRechallengeListResponse);
        }

        /// <summary>
        /// Every non-timeout outcome ends in SetRechallengeList. A timeout rebuilds and resends the
        /// request with no retry limit. Other errors and JSON parse failures both store an empty
        /// list.
        /// </summary>
        private void OnLoadRechallengeListResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    LoadRechallengeList();
                }
                else
                {
                    PlayerProfile.PlayerProfile.Instance.SetRechallengeList(new List<PlayerFriend>(), true);
                }
            }
            else
            {
                try
                {
                    var rechallengeResponse = JsonUtility.FromJson<RechallengeListResponse>(response.ScriptData.JSON);
                    PlayerProfile.PlayerProfile.Instance.SetRechallengeList(rechallengeResponse.userList, true);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex);
                    PlayerProfile.PlayerProfile.Instance.SetRechallengeList(new List<PlayerFriend>(), true);
                }
            }
        }
        #endregion Friends (End)

        #region Avatars (Start)


        /// <summary>
        /// The callback goes into _avatarsDataRequestCallback, which the response handler reads and
        /// which a timeout retry passes back in unchanged.
        /// </summary>
        public void SendAvatarsListRequest(OperationCallback<IOperationResult<IngameIconsConfig>> callback)
        {
            _avatarsDataRequestCallback = callback;
            GameSparks.Api.Requests.LogEventRequest req = RequestBuilder.CreateRequest();
            req.SetEventKey("getConfig");
            req.SetEventAttribute("name", "avatars");
            req.SetEventAttribute("platform", DefinePlatform());
            req.Send(OnAvatarsListResponse);
        }

        private void OnAvatarsListResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                // A timeout retries with no limit. Any other error is logged and reported to the
                // callback as a failed result.
                if (IsTimeoutError(response.Errors))
                {
                    SendAvatarsListRequest(_avatarsDataRequestCallback);
                    OnTimeoutOccured("AvatarsListRequest", response.Errors);
                    return;
                }
                OnErrorOccured("AvatarsListRequest", response.Errors);
                if (_avatarsDataRequestCallback != null)
                    _avatarsDataRequestCallback(new OperationResult<IngameIconsConfig>(response.GetErrorException()));
                return;
            }

            try
            {
                IngameIconsConfig data = JsonUtility.FromJson<IngameIconsConfig>(response.ScriptData.JSON);

                if (_avatarsDataRequestCallback != null)
                    _avatarsDataRequestCallback(new OperationResult<IngameIconsConfig>(data));
            }
            catch (Exception ex)
            {
                Debug.Log("Error Occured while parse player data :" + ex);
                // If the server JSON fails to parse, a default avatars config embedded in
                // Resources is parsed instead and handed to the callback as a success result; an
                // exception thrown by this fallback is not caught here.
                var xmlFile = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/dafaultAvatarsData"));
                IngameIconsConfig data = JsonUtility.FromJson<IngameIconsConfig>(xmlFile.text);
                xmlFile = null;
                if (_avatarsDataRequestCallback != null)
                    _avatarsDataRequestCallback(new OperationResult<IngameIconsConfig>(data));
            }
        }

        #endregion Avatars (End)




        /// <summary>
        /// Joins each error entry as a newline, key, colon and value, so an error map of error to
        /// timeout becomes a single line "error: timeout" after a leading newline, and logs it as a
        /// warning under reqKey.
        /// </summary>
        public void OnTimeoutOccured(string reqKey, GSData errors)
        {
            string errorsStr = string.Empty;
            foreach (KeyValuePair<string, System.Object> item in errors.BaseData)
            {
                errorsStr += "\n" + item.Key + ": " + item.Value;
            }

            Debug.LogWarningFormat("{0}: {1}", reqKey, errorsStr);

            if (errorsStr.Contains("ALREADY_PROCESSED"))
            {
                return;
            }

            if (Gameplay.GameplayModule.Instance.IsGameInProgress)
            {             
                return;
            }
        }

        public void OnErrorOccured(string reqKey, GSData errors)
        {
            Debug.LogErrorFormat("{0}: {1}", reqKey, errors.JSON);
        }

        /// <summary>
        /// A timeout is recognised only when the errors hold the key error with the string value
        /// timeout; a non-string value fails the as-cast and yields false.
        /// </summary>
        public bool IsTimeoutError(GSData errors)
        {
            return errors.BaseData.ContainsKey("error") && errors.BaseData["error"] as string == "timeout";
        }


        /// <summary>
        /// Responds to a connection check by restarting the whole application through the
        /// NewEntryPoint singleton.
        /// </summary>
        private void CheckConnection()
        {
            UnitySingleton<NewEntryPoint>.Instance.RestartApplication();
        }

        /// <summary>
        /// Formats the Facebook Graph profile picture address from the id and the requested width
        /// and height in pixels.
        /// </summary>
        public static string GetFacebookProfileImageUrl(string facebookId, int width, int height)
        {
            return string.Format("http://graph.facebook.com/{0}/picture?width={1}&height={2}", facebookId, width, height);
        }

        public static string GetFacebookProfileImageUrl(string facebookId, int size)
        {
            return GetFacebookProfileImageUrl(facebookId, size, size);
        }

        /// <summary>
        /// With no size given it asks for 210, which the overload above turns into width 210 and
        /// height 210.
        /// </summary>
        public static string GetFacebookProfileImageUrl(string facebookId)
        {
            return GetFacebookProfileImageUrl(facebookId, 210);
        }

        /// <summary>
        /// The request object serves both as the dictionary key for the callback and as the state
        /// passed to Send, so HandleAction can find the callback of this exact request. Unlike the
        /// shared-field callbacks above, several promo code requests can be in flight at once.
        /// </summary>
        public void GetPromoCode(string bundleId, int score, OperationCallback<IOperationResult<PromoCodeData>> callback)
        {
            GameSparks.Api.Requests.LogEventRequest request = new LogEventRequest()
                .SetEventKey("getPromoCode")
                .SetEventAttribute("bundleId", bundleId)
                .SetEventAttribute("playerScore", score);
            _promoCodeCallbacks.Add(request, callback);
            request.Send(HandleAction, request);
        }

        /// <summary>
        /// Removes the entry before invoking, so a callback runs at most once per request. Returns
        /// false when no callback was registered for the request or the stored one was null.
        /// </summary>
        private bool InvokePromoCodeCallback(LogEventRequest request, IOperationResult<PromoCodeData> result)
        {
            OperationCallback<IOperationResult<PromoCodeData>> callback = null;
            if (_promoCodeCallbacks.TryGetValue(request, out callback))
            {
                _promoCodeCallbacks.Remove(request);
            }

            if (callback != null)
            {
                callback(result);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A success result needs both promoCode and url to be non-empty. If either is missing, the
        /// code throws inside the try, which turns it into a failed result, so the registered
        /// callback gets exactly one result carrying either data or an exception.
        /// </summary>
        private void HandleAction(LogEventResponse response, System.Object state)
        {
            LogEventRequest request = (LogEventRequest)state;

            IOperationResult<PromoCodeData> result = null;
            if (response.HasErrors)
            {
                result = new OperationResult<PromoCodeData>(response.GetErrorException());
            }
            else
            {
                try
                {
                    PromoCodeData data = new PromoCodeData
                    {
                        Code = response.ScriptData.GetString("promoCode"),
                        Url = response.ScriptData.GetString("url"),
                    };

                    if (string.IsNullOrEmpty(data.Code))
                    {
                        throw new System.Exception("code is empty");
                    }

                    if (string.IsNullOrEmpty(data.Url))
                    {
                        throw new System.Exception("url is empty");
                    }

                    result = new OperationResult<PromoCodeData>(data);
                }
                catch (System.Exception ex)
                {
                    result = new OperationResult<PromoCodeData>(ex);
                }
            }

            InvokePromoCodeCallback(request, result);
        }

        /// <summary>
        /// Delegates to the content provider; the callback receives a Texture2D.
        /// </summary>
        public void LoadSprite(string key, AssetLoadingCallback<Texture2D> callback)
        {
            MELLENIAContentProvider.Instance.LoadTexture(key, callback);
        }

        /// <summary>
        /// Leaderboard request record. bundleId and callback are fixed at construction and must be
        /// non-empty and non-null, while the paging, social, weekly and friend filters can be set
        /// afterwards.
        /// </summary>
        private class QueuedLeaderboardRequest : ILeaderboardRequest
        {
            private readonly ResultCallback _callback;
            private bool _isAborted;
            private readonly string _bundleId;

            public QueuedLeaderboardRequest(string bundleId, ResultCallback callback)
            {
                if (string.IsNullOrEmpty(bundleId))
                {
                    throw new System.ArgumentException("bundleId is null or empty");
                }

                if (callback == null)
                {
                    throw new System.ArgumentNullException("callback");
                }

                _bundleId = bundleId;
                _callback = callback;
            }

            public string BundleId
            {
                get
                {
                    return _bundleId;
                }
            }

            public long StartAt { get; set; }
            public long ItemsCount { get; set; }
            public bool IsSocial { get; set; }
            public bool IsWeekly { get; set; }
            public List<string> FriendsId { get; set; }

            public bool IsAborted
            {
                get
                {
                    return _isAborted;
                }
            }

            /// <summary>
            /// Only sets the flag. InvokeCallback does not consult it, so whoever processes the
            /// request must check IsAborted itself.
            /// </summary>
            public void Abort()
            {
                _isAborted = true;
            }

            /// <summary>
            /// Passes the request itself to the callback along with success and result, so the
            /// receiver can read its bundle and paging values.
            /// </summary>
            public bool InvokeCallback(bool success, object result)
            {
                if (_callback != null)
                {
                    _callback(this, success, result);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Serializable so JsonUtility can fill it; the public field names must match the JSON keys
        /// gameData, skippedUids and customMatchState.
        /// </summary>
        [System.Serializable]
        public class ResponseChallenge
        {
            public string gameData;
            public List<string> skippedUids;
            public string customMatchState;
        }
    }
}
