/*
 * Queues two kinds of GameSparks leaderboard reads, around-me and range, with at most one request
 * of each kind in flight, and turns each reply into a LeaderboardEntry list for the queued
 * request's callback. A public Load method adds to its list and calls the matching Fire method.
 * The Fire method sends the first non-aborted request and sets a loading flag and a
 * current-request field. The response handler uses that field, then clears both and fires again,
 * so the queue drains one request at a time. The rest sends single backend requests (language,
 * matchmaking, virtual goods, receipt validation, subscription, push token, song of the day,
 * Twitter), several of which keep the request in a field so a timeout can re-send the same object.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.PlayerProfile;
using MELLENIA.Purchases;
using MELLENIA.SongOfTheDay;
using MELLENIA.Utils;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;

namespace MELLENIA.BackendConnection
{
    public partial class ServerConnection
    {
        #region ARoundMeRequest

        /// <summary>
        /// Builds an around-me request sized by AppConstants.Instance.LeaderBoardsEntryCount and
        /// returns the queued object itself, so marking it aborted before its turn makes
        /// FireAroundMeRequest drop it without sending.
        /// </summary>
        public ILeaderboardRequest LoadMELeaderBoardData(bool isSocial, string bundleId, ResultCallback callback,
            bool isWeekly, List<string> friendsId)
        {
            QueuedLeaderboardRequest leaderboardRequest =
                new QueuedLeaderboardRequest(bundleId, callback)
                {
                    IsSocial = isSocial,
                    IsWeekly = isWeekly,
                    FriendsId = friendsId,
                    ItemsCount = AppConstants.Instance.LeaderBoardsEntryCount
                };
            // Appending before firing matters: if another around-me request is in flight,
            // FireAroundMeRequest returns at once and this one waits until
            // LoadMELeaderBoardDataCallback fires the queue again.
            _loadMeLeaderBoardData.Add(leaderboardRequest);
            FireAroundMeRequest();
            return leaderboardRequest;
        }

        /// <summary>
        /// Asks only for the player's own all-time, non-social entry (ItemsCount 1); FriendsId
        /// stays unset, so no friend filter is sent.
        /// </summary>
        public ILeaderboardRequest LoadOnlyMeLeaderBoardData(string bundleId, ResultCallback callback)
        {
            QueuedLeaderboardRequest leaderboardRequest =
                new QueuedLeaderboardRequest(bundleId, callback)
                {
                    IsSocial = false,
                    IsWeekly = false,
                    ItemsCount = 1
                };
            _loadMeLeaderBoardData.Add(leaderboardRequest);
            FireAroundMeRequest();
            return leaderboardRequest;
        }

        /// <summary>
        /// Takes requests from the front, so they go out in the order they were queued. Aborted
        /// ones are discarded and the loop moves on; the break after the first send keeps one
        /// request in flight. If the list is empty or holds only aborted requests, nothing is sent
        /// and _loadingMe stays false.
        /// </summary>
        private void FireAroundMeRequest()
        {
            if (_loadingMe)
            {
                return;
            }

            while (_loadMeLeaderBoardData.Count > 0)
            {
                QueuedLeaderboardRequest leaderboardRequest = _loadMeLeaderBoardData[0];
                _loadMeLeaderBoardData.RemoveAt(0);

                if (leaderboardRequest.IsAborted)
                {
                    continue;
                }

                // The response carries no link to its request; because only one is in flight, the
                // callback reads this field to know whose callback to invoke.
                _currentlyLoadedMEParams = leaderboardRequest;
                _loadingMe = true;

                AroundMeLeaderboardRequest request = new AroundMeLeaderboardRequest();
                // The short code joins the period and bundle id, e.g. IsWeekly true with BundleId
                // "pack1" gives "weekly.bundleId.pack1", and false gives "main.bundleId.pack1".
                request.SetLeaderboardShortCode(string.Format("{0}.bundleId.{1}",
                    _currentlyLoadedMEParams.IsWeekly ? "weekly" : "main", _currentlyLoadedMEParams.BundleId));

                if (_currentlyLoadedMEParams.FriendsId != null)
                {
                    request.SetFriendIds(_currentlyLoadedMEParams.FriendsId);
                }

                // Friend ids are added only when given; entry count, social flag and the
                // error-on-not-social suppression are always set.
                request.SetEntryCount(_currentlyLoadedMEParams.ItemsCount);
                request.SetSocial(_currentlyLoadedMEParams.IsSocial);
                request.SetDontErrorOnNotSocial(true);
                request.SetIncludeFirst(0);
                request.SetIncludeLast(0);
                request.Send(LoadMELeaderBoardDataCallback);

                break;
            }
        }

        private void LoadMELeaderBoardDataCallback(AroundMeLeaderboardResponse response)
        {
            if (response.HasErrors)
            {
                // A NO_ENTRY or INVALID code on the short code is reported as success with an
                // empty list, not as a failure.
                if (response.Errors.ContainsKey("leaderboardShortCode") &&
                    (response.Errors.GetString("leaderboardShortCode").Equals("NO_ENTRY") ||
                     response.Errors.GetString("leaderboardShortCode").Equals("INVALID")))
                {
                    List<LeaderboardEntry> list = new List<LeaderboardEntry>();
                    _currentlyLoadedMEParams.InvokeCallback(true, list);
                }
                else if (IsTimeoutError(response.Errors))
                {
                    // Timeout: the same request goes back to the front so it is retried before
                    // newer ones. The state is cleared and the queue fired before
                    // OnTimeoutOccured, and the early return skips the shared reset at the end,
                    // which would otherwise clear _loadingMe and the current request while the
                    // retry is already in flight.
                    _loadMeLeaderBoardData.Insert(0, _currentlyLoadedMEParams);
                    _loadingMe = false;
                    _currentlyLoadedMEParams = null;
                    FireAroundMeRequest();
                    OnTimeoutOccured("LoadMELeaderBoardDataCallback", response.Errors);
                    return;
                }
                else
                {
                    // On a non-timeout error the caller's callback reports failure and the reset
                    // below sends the next queued around-me request.
                    OnErrorOccured("LoadMELeaderBoardDataCallback", response.Errors);
                    _currentlyLoadedMEParams.InvokeCallback(false, null);
                }
            }
            else
            {
                // Merges the Data, Last and First lists in that order. Entries from Last and First
                // are skipped when their UserId is already in the list, so a user shown in Data is
                // not repeated; duplicates inside Data itself are kept.
                List<LeaderboardEntry> list = new List<LeaderboardEntry>();

                try
                {
                    foreach (AroundMeLeaderboardResponse._LeaderboardData item in response.Data)
                    {
                        LeaderboardEntry entry = new LeaderboardEntry();
                        entry.City = item.City;
                        entry.Country = item.Country;
                        // FBId is empty unless the entry has an "FB" external id.
                        entry.FBId = string.Empty;

                        if (item.ExternalIds != null && item.ExternalIds.ContainsKey("FB"))
                        {
                            entry.FBId = item.ExternalIds.GetString("FB");
                        }

                        entry.ProfilePicture = item.GetStringValue("avatar");
                        // A missing rank becomes -1 and a missing score becomes 0, so callers see
                        // fixed values in place of nulls.
                        entry.Rank = item.Rank ?? -1;
                        entry.UserId = item.UserId;
                        entry.UserName = item.UserName;
                        entry.BundleId = item.GetStringValue("bundleId");
                        entry.Score = item.GetNumberValue("score") ?? 0;
                        list.Add(entry);
                    }

                    foreach (AroundMeLeaderboardResponse._LeaderboardData item in response.Last)
                    {
                        var id = item.UserId;

                        if (list.Exists((i) => i.UserId == id))
                        {
                            continue;
                        }

                        LeaderboardEntry entry = new LeaderboardEntry();
                        entry.City = item.City;
                        entry.Country = item.Country;
                        entry.FBId = string.Empty;

                        if (item.ExternalIds != null && item.ExternalIds.ContainsKey("FB"))
                        {
                            entry.FBId = item.ExternalIds.GetString("FB");
                        }

                        entry.ProfilePicture = item.GetStringValue("avatar");
                        entry.Rank = item.Rank ?? -1;
                        entry.UserId = item.UserId;
                        entry.UserName = item.UserName;
                        entry.BundleId = item.GetStringValue("bundleId");
                        entry.Score = item.GetNumberValue("score") ?? 0;
                        list.Add(entry);
                    }

                    foreach (AroundMeLeaderboardResponse._LeaderboardData item in response.First)
                    {
                        var id = item.UserId;

                        if (list.Exists((i) => i.UserId == id))
                        {
                            continue;
                        }

                        LeaderboardEntry entry = new LeaderboardEntry();
                        entry.City = item.City;
                        entry.Country = item.Country;
                        entry.FBId = string.Empty;

                        if (item.ExternalIds != null && item.ExternalIds.ContainsKey("FB"))
                        {
                            entry.FBId = item.ExternalIds.GetString("FB");
                        }

                        entry.ProfilePicture = item.GetStringValue("avatar");
                        entry.Rank = item.Rank ?? -1;
                        entry.UserId = item.UserId;
                        entry.UserName = item.UserName;
                        entry.BundleId = item.GetStringValue("bundleId");
                        entry.Score = item.GetNumberValue("score") ?? 0;
                        list.Add(entry);
                    }

                    // The list is handed over only after every item has been converted; an
                    // exception from any item lands in the catch and the callback gets failure and
                    // null.
                    _currentlyLoadedMEParams.InvokeCallback(true, list);
                }
                catch (Exception e)
                {
                    Debug.Log("Error Occured while parse player data :" + e);
                    _currentlyLoadedMEParams.InvokeCallback(false, null);
                }
            }

            // Reached after success, empty board, error or parse failure; clearing the flag and
            // firing again sends the next queued request.
            _loadingMe = false;
            _currentlyLoadedMEParams = null;
            FireAroundMeRequest();
        }

        #endregion

        #region LeaderBoards

        /// <summary>
        /// Range read starting at offset startAt. A positive itemsCount is the page size. Zero or a
        /// negative value means "only the last |itemsCount| entries", which FireLeaderboardRequest
        /// and LoadLeaderBoardDataCallback both handle specially.
        /// </summary>
        public ILeaderboardRequest LoadLeaderBoardData(long startAt, long itemsCount, bool isSocial, string bundleId,
            ResultCallback callback, bool isWeekly = false)
        {
            QueuedLeaderboardRequest leaderboardRequest = new QueuedLeaderboardRequest(bundleId, callback)
            {
                StartAt = startAt,
                ItemsCount = itemsCount,
                IsSocial = isSocial,
                IsWeekly = isWeekly
            };
            _loadLeaderBoardData.Add(leaderboardRequest);
            FireLeaderboardRequest();
            return leaderboardRequest;
        }

        /// <summary>
        /// Same FIFO, skip-aborted, one-in-flight rules as FireAroundMeRequest, but with its own
        /// list, flag and current-request field, so range and around-me reads never block each
        /// other.
        /// </summary>
        private void FireLeaderboardRequest()
        {
            if (_loadingBoard)
            {
                return;
            }

            while (_loadLeaderBoardData.Count > 0)
            {
                QueuedLeaderboardRequest leaderboardRequest = _loadLeaderBoardData[0];
                _loadLeaderBoardData.RemoveAt(0);

                if (leaderboardRequest.IsAborted)
                {
                    continue;
                }

                _currentlyLoadedParams = leaderboardRequest;
                _loadingBoard = true;

                LeaderboardDataRequest request = new LeaderboardDataRequest();
                request.SetLeaderboardShortCode(string.Format("{0}.bundleId.{1}",
                    _currentlyLoadedParams.IsWeekly ? "weekly" : "main", _currentlyLoadedParams.BundleId));
                request.SetSocial(_currentlyLoadedParams.IsSocial);
                request.SetDontErrorOnNotSocial(true);
                request.SetOffset(_currentlyLoadedParams.StartAt);

                // For ItemsCount 10 the entry count is 10. For ItemsCount -3 the entry count is 1
                // and IncludeLast is 3. For 0 the entry count is 1 and IncludeLast is 0.
                if (_currentlyLoadedParams.ItemsCount > 0)
                {
                    request.SetEntryCount(_currentlyLoadedParams.ItemsCount);
                }
                else
                {
                    request.SetEntryCount(1);
                    request.SetIncludeLast(Math.Abs(_currentlyLoadedParams.ItemsCount));
                }

                request.Send(LoadLeaderBoardDataCallback);


                break;
            }
        }

        private void LoadLeaderBoardDataCallback(LeaderboardDataResponse response)
        {
            if (response.HasErrors)
            {
                // The error handling matches the around-me callback: an empty-board code gives
                // success with an empty list, and a timeout re-queues the request at the front and
                // returns before the shared reset.
                if (response.Errors.ContainsKey("leaderboardShortCode") &&
                    (response.Errors.GetString("leaderboardShortCode").Equals("NO_ENTRY") ||
                     response.Errors.GetString("leaderboardShortCode").Equals("INVALID")))
                {
                    _currentlyLoadedParams.InvokeCallback(true, new List<LeaderboardEntry>());
                }
                else if (IsTimeoutError(response.Errors))
                {
                    _loadLeaderBoardData.Insert(0, _currentlyLoadedParams);
                    _loadingBoard = false;
                    _currentlyLoadedParams = null;
                    FireLeaderboardRequest();
                    OnTimeoutOccured("LoadLeaderBoardDataCallback", response.Errors);
                    return;
                }
                else
                {
                    // The callback reports failure and the reset below sends the next queued
                    // request.
                    OnErrorOccured("LoadLeaderBoardDataCallback", response.Errors);
                    _currentlyLoadedParams.InvokeCallback(false, null);
                }
            }
            else
            {
                // When ItemsCount is zero or negative, only response.Last is read. The single Data
                // entry from SetEntryCount(1) and any First entries are left out, so -3 yields
                // just the last three entries.
                bool toBreak = _currentlyLoadedParams.ItemsCount <= 0;
                List<LeaderboardEntry> list = new List<LeaderboardEntry>();

                try
                {
                    if (!toBreak)
                    {
                        // Merge order here is Data, First, then Last (the around-me callback uses
                        // Data, Last, First). A later list skips any UserId already taken. Unlike
                        // the around-me entries, BundleId is not filled.
                        foreach (LeaderboardDataResponse._LeaderboardData item in response.Data)
                        {
                            LeaderboardEntry entry = new LeaderboardEntry();
                            entry.City = item.City;
                            entry.Country = item.Country;
                            entry.FBId = string.Empty;

                            if (item.ExternalIds != null && item.ExternalIds.ContainsKey("FB"))
                            {
                                entry.FBId = item.ExternalIds.GetString("FB");
                            }

                            entry.ProfilePicture = item.GetStringValue("avatar");
                            entry.Rank = item.Rank ?? -1;
                            entry.UserId = item.UserId;
                            entry.UserName = item.UserName;
                            entry.Score = item.GetNumberValue("score") ?? 0;
                            list.Add(entry);
                        }

                        foreach (LeaderboardDataResponse._LeaderboardData item in response.First)
                        {
                            var id = item.UserId;

                            if (list.Exists((i) => i.UserId == id))
                            {
                                continue;
                            }

                            LeaderboardEntry entry = new LeaderboardEntry();
                            entry.City = item.City;
                            entry.Country = item.Country;
                            entry.FBId = string.Empty;

                            if (item.ExternalIds != null && item.ExternalIds.ContainsKey("FB"))
                            {
                                entry.FBId = item.ExternalIds.GetString("FB");
                            }

                            entry.ProfilePicture = item.GetStringValue("avatar");
                            entry.Rank = item.Rank ?? -1;
                            entry.UserId = item.UserId;
                            entry.UserName = item.UserName;
                            entry.Score = item.GetNumberValue("score") ?? 0;
                            list.Add(entry);
                        }
                    }

                    foreach (LeaderboardDataResponse._LeaderboardData item in response.Last)
                    {
                        var id = item.UserId;
                        if (list.Exists((i) => i.UserId == id))
                        {
                            continue;
                        }

                        LeaderboardEntry entry = new LeaderboardEntry();
                        entry.City = item.City;
                        entry.Country = item.Country;
                        entry.FBId = string.Empty;

                        if (item.ExternalIds != null && item.ExternalIds.ContainsKey("FB"))
                        {
                            entry.FBId = item.ExternalIds.GetString("FB");
                        }

                        entry.ProfilePicture = item.GetStringValue("avatar");
                        entry.Rank = item.Rank ?? -1;
                        entry.UserId = item.UserId;
                        entry.UserName = item.UserName;
                        entry.Score = item.GetNumberValue("score") ?? 0;
                        list.Add(entry);
                    }

                    _currentlyLoadedParams.InvokeCallback(true, list);
                }
                catch (Exception e)
                {
                    // Any exception during conversion reports failure with a null list, then the
                    // shared reset below still runs so the queue keeps moving.
                    Debug.Log("Error Occured while parse player data :" + e);
                    _currentlyLoadedParams.InvokeCallback(false, null);
                }
            }

            // Reached after every path except the timeout return, so exactly one reset and re-fire
            // happens per response.
            _loadingBoard = false;
            _currentlyLoadedParams = null;

            FireLeaderboardRequest();
        }

        #endregion

        #region INTERNALIZATION

        /// <summary>
        /// Sends a durable "updatePlayerLang" event with the locale under "lang"; the response
        /// handler below does nothing with either an error or a success.
        /// </summary>
        public void SendLocalisationKey(string localeKey)
        {
            LogEventRequest req = RequestBuilder.CreateRequest();
            req.SetEventKey("updatePlayerLang");
            req.SetEventAttribute("lang", localeKey);
            req.SetDurable(true);
            req.Send(OnLocaliationSent);
        }

        private void OnLocaliationSent(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                return;
            }
        }

        #endregion

        #region MatchMaking

        /// <summary>
        /// Requests a match with the fixed short code "demoGame" and skill 0; the response is only
        /// written to the Unity log.
        /// </summary>
        public void SendLoadMatchRequest()
        {
            MatchmakingRequest req = new MatchmakingRequest();
            req.SetMatchShortCode("demoGame");
            req.SetSkill(0);
            req.Send(OnMatchmakingResponse);
        }

        private void OnMatchmakingResponse(MatchmakingResponse obj)
        {
            Debug.Log(obj.JSONString);
        }

        #endregion

        #region VirtualGoods

        /// <summary>
        /// Requests the list of virtual goods; the handler passes them to PurchasesModule.
        /// </summary>
        public void SendListVirtualGoodsRequiest()
        {
            ListVirtualGoodsRequest res = new ListVirtualGoodsRequest();
            res.Send(OnListVirtualGoodsResponse);
        }

        /// <summary>
        /// On timeout a fresh list request is sent and the timeout reported. Other errors are only
        /// reported, and PurchasesModule is not set up.
        /// </summary>
        private void OnListVirtualGoodsResponse(GameSparks.Api.Responses.ListVirtualGoodsResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    SendListVirtualGoodsRequiest();
                    OnTimeoutOccured("OnListVirtualGoodsResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnListVirtualGoodsResponse", response.Errors);
                }
            }
            else
            {
                // The raw JSON is parsed again with Unity's JsonUtility into the game's own
                // Purchases.ListVirtualGoodsResponse type, which shares its name with the
                // GameSparks response, hence the full names. Only its virtualGoods member is used.
                Purchases.ListVirtualGoodsResponse responseData =
                    JsonUtility.FromJson<Purchases.ListVirtualGoodsResponse>(response.JSONString);
                PurchasesModule.Instance.Setup(responseData.virtualGoods);
            }
        }


        #endregion

        #region Purchases

        /// <summary>
        /// The callback and the built request are kept in fields so the response handler can reach
        /// them and a timeout can re-send the identical request. The fields hold one validation at
        /// a time, so calling again before a response replaces both. The sandbox flag comes from
        /// AppConstants.
        /// </summary>
        public void SendIosPurchaseValidation(string receipt, ActionCallback iosValidationCallback)
        {
            _iosValidationCallback = iosValidationCallback;
            _iOSBuyGoodsRequest = new IOSBuyGoodsRequest();
            _iOSBuyGoodsRequest.SetDurable(true);
            _iOSBuyGoodsRequest.SetReceipt(receipt);
            _iOSBuyGoodsRequest.SetSandbox(AppConstants.Instance.IsSandboxPurchases);
            _iOSBuyGoodsRequest.Send(OnIosPurchaseValidationResponce);
        }

        /// <summary>
        /// A timeout re-sends the stored request with this same handler. The stored callback runs
        /// only on a response without errors, and it is cleared only after that.
        /// </summary>
        private void OnIosPurchaseValidationResponce(BuyVirtualGoodResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _iOSBuyGoodsRequest.Send(OnIosPurchaseValidationResponce);
                    OnTimeoutOccured("OnIosPurchaseValidationResponce", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnIosPurchaseValidationResponce", response.Errors);
                }
            }
            else
            {
                // A purchase counts as granted if the reply lists bought items or adds any
                // Currency1. A reply with neither, e.g. BoughtItems null and Currency1Added 0,
                // gives false.
                if (response.BoughtItems != null || response.Currency1Added != 0)
                {
                    _iosValidationCallback.Invoke(true, null);
                }
                else
                {
                    _iosValidationCallback.Invoke(false, null);
                }

                _iosValidationCallback = null;
            }
        }

        /// <summary>
        /// Same flow as the iOS validation, using the signature and signed data in place of a
        /// receipt and with no sandbox flag. Its callback and request fields are separate from the
        /// iOS ones.
        /// </summary>
        public void SendAndroidPurchaseValidation(string signature, string signedData,
            ActionCallback gpValidationCallback)
        {
            _gpValidationCallback = gpValidationCallback;
            _googlePlayBuyGoodsRequest = new GooglePlayBuyGoodsRequest();
            _googlePlayBuyGoodsRequest.SetDurable(true);
            _googlePlayBuyGoodsRequest.SetSignature(signature);
            _googlePlayBuyGoodsRequest.SetSignedData(signedData);
            _googlePlayBuyGoodsRequest.Send(OnGPPurchaseValidationResponce);
        }

        /// <summary>
        /// Same rules as the iOS handler: timeout re-sends the stored request, other errors are
        /// only reported, and success decides true or false from bought items or Currency1.
        /// </summary>
        private void OnGPPurchaseValidationResponce(BuyVirtualGoodResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _googlePlayBuyGoodsRequest.Send(OnGPPurchaseValidationResponce);
                    OnTimeoutOccured("OnGPPurchaseValidationResponce", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnGPPurchaseValidationResponce", response.Errors);
                }
            }
            else
            {
                if (response.BoughtItems != null || response.Currency1Added != 0)
                {
                    _gpValidationCallback.Invoke(true, null);
                }
                else
                {
                    _gpValidationCallback.Invoke(false, null);
                }

                _gpValidationCallback = null;
            }
        }

        #endregion

        #region Subscriptions

        /// <summary>
        /// The "delta" attribute is the whole seconds from now until expirationDate. For example,
        /// an expiry one hour after DateTime.UtcNow gives 3600, and a past date gives a negative
        /// number. DateTime subtraction ignores Kind, so expirationDate is compared as if it were
        /// UTC. The date is kept for the response handler.
        /// </summary>
        public void SendUpdateSubscription(DateTime expirationDate)
        {
            _expirationDate = expirationDate;
            _activateAllContentReq = RequestBuilder.CreateRequest();
            _activateAllContentReq.SetEventKey("activateAllContent");
            _activateAllContentReq.SetEventAttribute("delta",
                Mathf.RoundToInt((float) (expirationDate - DateTime.UtcNow).TotalSeconds));
            _activateAllContentReq.SetDurable(true);
            _activateAllContentReq.Send(OnSubscriptionRequestSent);
        }

        /// <summary>
        /// A timeout re-sends the stored event, so the retry carries the delta computed at the
        /// first send. On success the profile unlocks content until the saved _expirationDate.
        /// </summary>
        private void OnSubscriptionRequestSent(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _activateAllContentReq.Send(OnSubscriptionRequestSent);
                    OnTimeoutOccured("OnSubscriptionRequestSent", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnSubscriptionRequestSent", response.Errors);
                }
            }
            else
            {
                PlayerProfile.PlayerProfile.Instance.UnlockContent(_expirationDate);
            }
        }

        #endregion

        #region PushNotifications

        /// <summary>
        /// The device OS is sent only when it is non-empty. The callback and request are kept in
        /// fields so a timeout can re-send the same registration.
        /// </summary>
        public void SendPushTokenToBackend(string token, string deviceOS, ActionCallback callback)
        {
            _pushTokensentCallback = callback;
            _pushRegistrationRequest = new PushRegistrationRequest();

            if (!string.IsNullOrEmpty(deviceOS))
            {
                _pushRegistrationRequest.SetDeviceOS(deviceOS);
            }

            _pushRegistrationRequest.SetPushId(token);
            _pushRegistrationRequest.SetDurable(true);
            _pushRegistrationRequest.Send(OnPushTokenSent);
        }

        /// <summary>
        /// The request field is cleared after success or a non-timeout error but kept on timeout
        /// for the re-send. Only success invokes the callback, passing the registration id, and it
        /// is cleared after one use.
        /// </summary>
        private void OnPushTokenSent(PushRegistrationResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _pushRegistrationRequest.Send(OnPushTokenSent);
                    OnTimeoutOccured("OnPushTokenSent", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnPushTokenSent", response.Errors);
                    _pushRegistrationRequest = null;
                }
            }
            else
            {
                if (_pushTokensentCallback != null)
                {
                    _pushTokensentCallback.Invoke(true, response.RegistrationId);
                    _pushTokensentCallback = null;
                }
                _pushRegistrationRequest = null;
            }
        }

        #endregion

        #region SongOfTheDay

        /// <summary>
        /// Only one song-of-the-day callback is stored, so a second call before the response
        /// replaces the first. The reply goes to OnSOTDResponse.
        /// </summary>
        public void GetSongOfTheDayData(ActionCallback callback)
        {
            _getSongOfTheDayCallback = callback;
            RequestBuilder.CreateRequest()
                .SetEventKey("getSongOfTheDay")
                .Send(OnSOTDResponse);
        }

        /// <summary>
        /// The field is cleared before the callback runs. A callback that immediately calls
        /// GetSongOfTheDayData again therefore keeps its new callback instead of having it wiped
        /// afterwards.
        /// </summary>
        private void InvokeSongOfTheDayCallback(bool success, object data)
        {
            ActionCallback callback = _getSongOfTheDayCallback;
            _getSongOfTheDayCallback = null;

            if (callback != null)
            {
                callback.Invoke(success, data);
            }
        }

        private void OnSOTDResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    // A timeout calls GetSongOfTheDayData again with the stored callback, which
                    // builds a new event request. Returning here leaves the callback in place for
                    // that retry.
                    GetSongOfTheDayData(_getSongOfTheDayCallback);
                    OnTimeoutOccured("OnSOTDResponse", response.Errors);
                    return;
                }

                Debug.LogError(response.JSONString);

                OnErrorOccured("OnSOTDResponse", response.Errors);
                InvokeSongOfTheDayCallback(false, null);
            }
            else
            {
                // All values come from the "sod" object in the script data. GetInt returns a
                // nullable value, so a missing bundlePrice, reward or index throws at the cast or
                // at .Value, and nothing here catches it. The index number becomes the date
                // string, e.g. 42 becomes "42".
                SOTDData sOTDData = new SOTDData();
                sOTDData.bundleId = response.ScriptData.GetGSData("sod").GetString("bundleId");
                sOTDData.packCost = (int) response.ScriptData.GetGSData("sod").GetInt("bundlePrice");
                sOTDData.reward = (int) response.ScriptData.GetGSData("sod").GetInt("reward");
                sOTDData.dateString = response.ScriptData.GetGSData("sod").GetInt("index").Value.ToString();
                sOTDData.trackId = response.ScriptData.GetGSData("sod").GetString("trackCode");
                InvokeSongOfTheDayCallback(true, sOTDData);
            }
        }

        #endregion

        #region Twitter

        /// <summary>
        /// Stores the callback in twitterCallback, then sends a durable Twitter connect with the
        /// access token and secret and SetSwitchIfPossible(true). The response goes to
        /// OnConnectTwitter.
        /// </summary>
        public void ConnectTwitterRequest(string accessToken, string accessSecret, SimpleCallback callback = null)
        {
            twitterCallback = callback;
            new TwitterConnectRequest()
                .SetAccessSecret(accessSecret)
                .SetAccessToken(accessToken)
                .SetSwitchIfPossible(true)
                .SetDurable(true)
                .Send(OnConnectTwitter);
        }

        #endregion
    }
}
