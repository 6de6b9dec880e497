/*
 * Sends account, friend, password, email-verification, daily-bonus, feature-flag and leaderboard
 * requests to the GameSparks backend, and turns the replies into callbacks, profile updates and
 * events. Each public method stores its caller's callback in a shared field, builds either a
 * LogEvent request with an event key and attributes or a built-in request, and sends it with a
 * private handler. On a timeout, most handlers resend the request, either by calling the public
 * method again or by resending a stored request field, and then report the timeout. Other errors
 * are usually only logged. Because callbacks and stored requests live in single fields, a second
 * call of the same kind before the first reply replaces them, so every later reply goes to the
 * newest callback.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Callbacks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using MELLENIA.PlayerProfile;
using MELLENIA.Cache;
using UnityEngine.iOS;
using MELLENIA.Utils;
using MELLENIA.GUI;
using MELLENIA.DailyBonuses;
using MELLENIA;

namespace MELLENIA.BackendConnection
{
   public partial class ServerConnection
    {
        #region HandleAccountDetails
        /// <summary>
        /// Handles the account details that come back after connecting Facebook. It uses the user
        /// id, XP and tutorial bundle that were saved before the connect to decide whether the
        /// player ended up on a different account.
        /// </summary>
        private void OnAccountDetailsFromFBConnect(AccountDetailsResponse response)
        {
            var PPResult = HandleAccountDetailsResponse(response);

            // The player switched to another account. Keep the higher of the two XP values, so
            // switching never lowers XP: with 120 XP saved before and 80 on the new account, the
            // result is 120.
            if (_userIDBeforeFacebookConnect != response.UserId && _xpBeforeFacebookConnect != null)
            {
                PPResult.Result.currencies.xp = PPResult.Result.currencies.xp > (int)_xpBeforeFacebookConnect ? PPResult.Result.currencies.xp : (int)_xpBeforeFacebookConnect;
            }
            // The merged XP is written into the result before the common Facebook callback runs,
            // so that callback already sees it.
            InvokeCommonConnectFacebookCallback(PPResult);

            // A switched account gets the tutorial marked as passed. It is also given the tutorial
            // bundle from the previous account, unless that bundle is already active.
            if (_userIDBeforeFacebookConnect != response.UserId)
            {
                TutorialManager.Instance.PassTutorial();

                if (!PlayerProfile.PlayerProfile.Instance.IsBoughtBundleActive(_tutorialBundleBeforeFacebookConnect))
                    PlayerProfile.PlayerProfile.Instance.BuyBundle(MELLENIAContentProvider.Instance.GetBundle(_tutorialBundleBeforeFacebookConnect), true);

            }

            // The saved values are cleared so that the next Facebook connect begins with no
            // snapshot, and the XP merge above is skipped unless new values are saved.
            _userIDBeforeFacebookConnect = null;
            _xpBeforeFacebookConnect = null;
            _tutorialBundleBeforeFacebookConnect = null;
        }

        #endregion

        #region DeviceAuth

        /// <summary>
        /// Starts device authentication. The callback is kept in a field until the reply is fully
        /// handled, which includes the required-update check.
        /// </summary>
        public void SendDeviceAuthRequest(ActionCallback<AuthenticationResponse> callback)
        {
            _deviceAuthCallback = callback;
            var request = new DeviceAuthenticationRequest();
            request.Send(DeviceAuthenticationResponse);
        }

        /// <summary>
        /// Clears the stored callback before calling it. If the callback starts a new
        /// authentication, its new callback is not wiped out afterwards, and each callback runs at
        /// most once.
        /// </summary>
        private void InvokeDeviceAuthCallback(bool success, AuthenticationResponse result, object data)
        {
            var callback = _deviceAuthCallback;
            _deviceAuthCallback = null;
            if (callback != null)
                callback(success, result, data);
        }

        private void DeviceAuthenticationResponse(AuthenticationResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    // A retry passes the stored callback back in, so the same caller still gets
                    // the final result.
                    SendDeviceAuthRequest(_deviceAuthCallback);
                    OnTimeoutOccured("OnDeviceAuthResponce", response.Errors);
                    return;
                }
                OnErrorOccured("OnDeviceAuthResponce", response.Errors);
                InvokeDeviceAuthCallback(false, response, null);

                return;
            }
            // On success, the reply is passed through the required-update check first. The update
            // result goes to the entry point, and authentication finishes in the continuation
            // below.
            CheckRequiredUpdateReqeust((bool success, string message) => NewEntryPoint.Instance.OnRequiredUpdateResponse(success, message), OnDeviceAuthResponseAfterReqUpdateCheck, response);
        }

        private void OnDeviceAuthResponseAfterReqUpdateCheck(AuthenticationResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    SendDeviceAuthRequest(_deviceAuthCallback);
                    OnTimeoutOccured("OnDeviceAuthResponceAfterReqUpdateCheck", response.Errors);
                    return;
                }
                OnErrorOccured("OnDeviceAuthResponceAfterReqUpdateCheck", response.Errors);
                InvokeDeviceAuthCallback(false, response, null);

                return;
            }
            // The user id and the authenticated flag are set before the callback runs, so the
            // callback can already make authenticated requests.
            GamesparkUserId = response.UserId;
            IsAuthenticated = true;
            InvokeDeviceAuthCallback(true, response, null);

            // NewPlayer is a nullable bool, so only an explicit true gives a brand-new player a
            // generated default display name.
            if (response.NewPlayer == true)
                SendUpdatePlayerName(PlayerProfile.PlayerProfile.GenerateDefaultDisplayName(), null);
        }
        #endregion

        #region SearchFriends
        //Function searched friends on server by given patram

        private string _searchFriendsKeys;

        /// <summary>
        /// Sends a findPlayers event that matches on display name. The keys are stored so that a
        /// timeout can repeat the same search.
        /// </summary>
        public void SearchFriends(ActionCallback callback, string keys)
        {
            _searchFriendCallback = callback;
            _searchFriendsKeys = keys;
            var query = RequestBuilder.CreateRequest().SetEventKey("findPlayers").SetEventAttribute("displayName", keys);
            Debug.Log(query.JSONString);
            query.Send(OnSearchFriendsResult);
        }

        private void OnSearchFriendsResult(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    // On timeout the search is sent again with the stored keys and callback.
                    SearchFriends(_searchFriendCallback, _searchFriendsKeys);
                    OnTimeoutOccured("OnLoadFriendsResponse", response.Errors);
                    return;
                }
                // Non-timeout errors do not call the search callback, so the caller gets no reply.
                OnErrorOccured("OnLoadFriendsResponse", response.Errors);
                return;
            }

            Debug.Log(response.JSONString);
            List<FoundFriend> Friends = new List<FoundFriend>();
            // Each entry of the playerList script data is parsed with JsonUtility into a
            // FoundFriend. An empty list gives the callback an empty list.
            List<GSData> PlayersID = response.ScriptData.GetGSDataList("playerList");

            foreach (GSData playerDataItem in PlayersID)
            {
                FoundFriend _fr = JsonUtility.FromJson<FoundFriend>(playerDataItem.JSON);
                Friends.Add(_fr);
            }

            // The search callback is not cleared, so it stays set until the next search replaces
            // it.
            if (_searchFriendCallback != null)
                _searchFriendCallback(true, Friends);
        }
        #endregion

        #region SendFriendRequest

        /// <summary>
        /// Sends a friendRequest event for the given player id. There is no timeout retry, and any
        /// error reports false to the callback.
        /// </summary>
        public void SendFriendRequestRequest(string id, ActionCallback callback)
        {
            _sendInviteFriend = callback;

            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("friendRequest");
            request.SetEventAttribute("player_id", id);
            request.Send(SendFriendRequestResponse);
        }

        private void SendFriendRequestResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (_sendInviteFriend != null)
                    _sendInviteFriend(false, null);

                return;
            }
            else
            {
                if (_sendInviteFriend != null)
                    _sendInviteFriend(true, null);
            }
        }
        #endregion

        #region GetFriendRequests
        //Request for loading all pending requests from db

        public void GetFriendRequests(SimpleCallback callback = null)
        {
            // The callback is optional and is cleared after use, both on success and on a
            // non-timeout error. On such an error it is not called.
            _getFriendRequestsCallback = callback;

            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("getFriendRequests");
            request.Send(GetFriendRequestsResponse);
            // The request is kept in a field so that the timeout branch can resend the same
            // object.
            _loadPlayerFriendsRequest = request;
        }

        private void GetFriendRequestsResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _loadPlayerFriendsRequest.Send(OnLoadFriendsResponse);
                    OnTimeoutOccured("OnLoadFriendsResponse", response.Errors);
                    return;
                }
                _loadPlayerFriendsRequest = null;
                OnErrorOccured("OnLoadFriendsResponse", response.Errors);
                _getFriendRequestsCallback = null;

                return;
            }
            _loadPlayerFriendsRequest = null;


            // The parsed list replaces the profile's friend requests as a whole rather than being
            // merged. After that, listeners are notified through FireUpdateFriendsRequests, and
            // only then does the optional callback run.
            List<FriendRequest> Friends = new List<FriendRequest>();
            List<GSData> PlayersID = response.ScriptData.GetGSDataList("friendRequests");


            foreach (GSData playerDataItem in PlayersID)
            {
                FriendRequest fr = JsonUtility.FromJson<FriendRequest>(playerDataItem.JSON);
                Friends.Add(fr);
            }

            PlayerProfile.PlayerProfile.Instance.FriendsRequests = Friends;
            PlayerProfile.PlayerProfile.Instance.FireUpdateFriendsRequests();

            if (_getFriendRequestsCallback != null)
                _getFriendRequestsCallback();
            _getFriendRequestsCallback = null;
        }
        #endregion

        #region ApproveFriendRequest
        public void ApproveFriendRequest()
        {

        }
        #endregion

        #region UpdateUserNameAndPassword
        /// <summary>
        /// An empty login or password leaves that detail unchanged. A non-empty login is set as
        /// both the display name and the user name.
        /// </summary>
        public void UpdateLoginPassword(string login, string pass, ActionCallback callback)
        {
            _updateLoginPasswordcallback = callback;

            var request = new ChangeUserDetailsRequest();

            if (!string.IsNullOrEmpty(login))
            {
                request.SetDisplayName(login);
                request.SetUserName(login);
            }

            if (!string.IsNullOrEmpty(pass))
            {
                request.SetNewPassword(pass);
            }

            request.Send(UpdateLoginPasswordResponse);
        }

        private void UpdateLoginPasswordResponse(ChangeUserDetailsResponse resp)
        {
            if (resp.HasErrors)
            {

                // An error keyed USERNAME is reported as "taken", which means the name is already
                // in use. Any other error is reported with an empty message.
                if (resp.Errors.ContainsKey("USERNAME"))
                {
                    if (_updateLoginPasswordcallback != null)
                    {
                        _updateLoginPasswordcallback(false, "taken");
                    }
                }
                else
                {
                    if (_updateLoginPasswordcallback != null)
                        _updateLoginPasswordcallback(false, String.Empty);
                }
            }
            else
            {
                if (_updateLoginPasswordcallback != null)
                    _updateLoginPasswordcallback(true, String.Empty);
            }
        }
        #endregion

        #region UpdatePublicPlayerData
        /// <summary>
        /// Sends an updatePlayerInfo event and ignores the reply, so a failure is never reported.
        /// </summary>
        public void UpdatePublicPlayerData(string userName, string dName, string fbId, string avatar)
        {
            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("updatePlayerInfo");
            request.SetEventAttribute("displayName", dName);
            request.SetEventAttribute("userName", userName);
            request.SetEventAttribute("fbId", fbId);
            request.SetEventAttribute("avatar", avatar);
            request.Send((LogEventResponse obj) =>
            {
            });
        }
        #endregion

        #region ACCEPT-DECLINE FRIEND REQUEST
        /// <summary>
        /// Accepting or declining a friend request only sends the request id and logs the outcome.
        /// No callback or profile update follows.
        /// </summary>
        public void AcceptFriendRequest(string obj)
        {
            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("acceptFriendRequest");
            request.SetEventAttribute("request_id", obj);
            request.Send(AcceptFriendResponce);
        }

        private void AcceptFriendResponce(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                Debug.LogErrorFormat("Error: Accept friend failed - {0}", response.JSONString);
            }
            else
            {
                Debug.Log("Accepted");
            }
        }

        public void DeclineFriendRequest(string obj)
        {
            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("declineFriendRequest");
            request.SetEventAttribute("request_id", obj);
            request.Send(DeclineFriendResponse);
        }

        private void DeclineFriendResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                Debug.LogErrorFormat("Error: Decline friend failed - {0}", response.JSONString);
            }
            else
            {
                Debug.Log("Declined");
            }
        }
        #endregion

        #region MergeAccounts

        /// <summary>
        /// Connects Facebook with SwitchIfPossible set to false, so the session stays on the
        /// current player while the token is linked.
        /// </summary>
        public void MergeChooseCurrentAccount(string accessToken, SimpleCallback callback)
        {
            _commonAccountMergeCallback = callback;

            FacebookConnectRequest request = new FacebookConnectRequest();
            request.SetAccessToken(accessToken);
            request.SetSyncDisplayName(true);
            request.SetDoNotLinkToCurrentPlayer(false);
            request.SetErrorOnSwitch(false);
            request.SetSwitchIfPossible(false);
            request.SetDurable(true);

            request.Send(OnMergeAccountResponse);
        }

        /// <summary>
        /// This differs from MergeChooseCurrentAccount only in SwitchIfPossible being true. That
        /// lets the session switch to the player already linked to this Facebook token.
        /// </summary>
        public void MergeChooseOtherAccount(string accessToken, SimpleCallback callback)
        {
            _commonAccountMergeCallback = callback;

            FacebookConnectRequest request = new FacebookConnectRequest();
            request.SetAccessToken(accessToken);
            request.SetSyncDisplayName(true);
            request.SetDoNotLinkToCurrentPlayer(false);
            request.SetErrorOnSwitch(false);
            request.SetSwitchIfPossible(true);
            request.SetDurable(true);

            request.Send(OnMergeAccountResponse);
        }

        /// <summary>
        /// Calls the merge callback whether or not the reply has errors. The callback gets no
        /// result, so callers must reload state to learn the outcome.
        /// </summary>
        private void OnMergeAccountResponse(GameSparks.Api.Responses.AuthenticationResponse obj)
        {
            if (_commonAccountMergeCallback != null)
                _commonAccountMergeCallback();
        }

        #endregion

        #region DAILY BONUS
        /// <summary>
        /// The save object is serialized with JsonUtility into the dailyBonus attribute.
        /// </summary>
        public void UpdateDailyBonusDataRequest(DailyBonusPlayerSave save)
        {
            _updateEdbRequest = RequestBuilder.CreateRequest();
            _updateEdbRequest.SetEventKey("updateDailyBonus");
            _updateEdbRequest.SetEventAttribute("dailyBonus", JsonUtility.ToJson(save));
            _updateEdbRequest.Send(OnDailyBonusDataUpdated);
        }

        /// <summary>
        /// Runs on every reply without checking for errors. It then refreshes the DailyLoginView
        /// screen.
        /// </summary>
        private void OnDailyBonusDataUpdated(LogEventResponse obj)
        {
            Debug.Log("Daily Bonus Data updated");

            _updateEdbRequest = null;
            GUISystem.Instance.UpdateView("DailyLoginView", null);
        }

        /// <summary>
        /// Requests the dailyRewards config for the current platform. The callback is stored for
        /// the timeout retry.
        /// </summary>
        public void SendDailyBonusConfigRequest(OperationCallback<IOperationResult<DailyBonusConfig>> callback)
        {
            _edbConfigCallback = callback;

            _getEdbConfigRequest = RequestBuilder.CreateRequest();
            _getEdbConfigRequest.SetEventKey("getConfig");
            _getEdbConfigRequest.SetEventAttribute("name", "dailyRewards");

            _getEdbConfigRequest.SetEventAttribute("platform", DefinePlatform());

            _getEdbConfigRequest.Send(OnDailyBonusConfigResponse);
        }

        private void OnDailyBonusConfigResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    SendDailyBonusConfigRequest(_edbConfigCallback);
                    OnTimeoutOccured("OnEDBConfigResponse", response.Errors);
                    return;
                }
                OnErrorOccured("OnEDBConfigResponse", response.Errors);
                return;
            }

            // Parsing is wrapped because the script data may be missing or not match
            // DailyBonusConfig. Either problem throws inside the try.
            try
            {
                Debug.Log("OnDailyBonusConfigResponse " + response.ScriptData.JSON);
                DailyBonusConfig dConfig = JsonUtility.FromJson<DailyBonusConfig>(response.ScriptData.JSON);
                if (_edbConfigCallback != null)
                    _edbConfigCallback(new OperationResult<DailyBonusConfig>(dConfig));
            }
            catch (Exception e)
            {
                Debug.Log("Error Occured while parse EDB data :" + e);
                // As a fallback, the embedded defaultEdbData text asset is parsed instead, so the
                // caller still gets a config.
                var defaultConfigsAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/" + "defaultEdbData"));
                DailyBonusConfig dConfig = JsonUtility.FromJson<DailyBonusConfig>(defaultConfigsAsset.text);
                defaultConfigsAsset = null;

                if (_edbConfigCallback != null)
                    _edbConfigCallback(new OperationResult<DailyBonusConfig>(dConfig));
            }
            // The callback is cleared only after a reply is handled. On a non-timeout error it
            // stays set and is not called.
            _edbConfigCallback = null;
        }
        #endregion

        #region password_code
        /// <summary>
        /// Drives a server script through an AuthenticationRequest with an empty user name and
        /// password, where the script data action selects the password-recovery step.
        /// </summary>
        public void EmailPasswordReminder(string email, Action<bool, string> onReminderCallback)
        {
            this.OnReminderCallback = onReminderCallback;

            GSRequestData data = new GSRequestData()
                .AddString("action", "passwordRecoveryRequest")
                .AddString("email", email);

            new AuthenticationRequest()
                .SetPassword(string.Empty)
                .SetUserName(string.Empty)
                .SetScriptData(data)
                .Send(OnEmailPasswordReminder);
            // The email is remembered because VerefyReminderCode sends it with the code. That
            // means the reminder must be requested first in the same session.
            remindedEmail = email;
        }

        public void OnEmailPasswordReminder(AuthenticationResponse response)
        {
            // The script signals success through the error data. Only an "action" error equal to
            // "complete" counts as success, and any other reply, or a null one, gives "try again".
            if (response != null && response.HasErrors && response.Errors.GetString("action") == "complete")
            {
                OnReminderCallback(true, string.Empty);
            }
            else
            {
                OnReminderCallback(false, "try again");
            }
        }

        public void VerefyReminderCode(string code, string newPassword, Action<bool, string> onReminderCodeCallback)
        {
            this.OnReminderCodeCallback = onReminderCodeCallback;

            int parsedCode;
            // A code that is not a number is rejected locally and no request is sent. For example,
            // "12a4" gives "wrong code". A code such as "0042" is sent as the number 42.
            if (!int.TryParse(code, out parsedCode))
            {
                if (OnReminderCodeCallback != null)
                    OnReminderCodeCallback(false, "wrong code");
                return;
            }

            GSRequestData data = new GSRequestData()
                .AddString("action", "resetPassword")
                .AddString("email", remindedEmail)
                .AddNumber("code", parsedCode)
                .AddString("password", newPassword);

            new AuthenticationRequest()
                .SetPassword(string.Empty)
                .SetUserName(string.Empty)
                .SetScriptData(data)
                .Send(OnVerefyReminderCode);
        }

        public void OnVerefyReminderCode(AuthenticationResponse response)
        {
            // A null reply gives "try again". A reply that does not mark "complete" gives "wrong
            // code".
            if (response != null)
            {
                if (response != null && response.HasErrors && response.Errors.GetString("action") == "complete")
                {
                    OnReminderCodeCallback(true, string.Empty);
                }
                else
                {
                    OnReminderCodeCallback(false, "wrong code");
                }
            }
            else
            {
                OnReminderCodeCallback(false, "try again");
            }
        }
        #endregion

        #region resendConfirmationCode
        public void ResendConfirmationCode()
        {
            // Throttles resends to one per 20 seconds. A call 12 seconds after the last send is
            // ignored, and a call 25 seconds after it sends again and restarts the timer.
            if (codeWasResended)
            {
                if ((DateTime.Now - lastTimeCodeResended).TotalSeconds < 20d)
                {
                    return;
                }
            }

            lastTimeCodeResended = DateTime.Now;
            codeWasResended = true;

            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("resendVerificationCode");

            // The request is sent with no handler, so its result is never seen here.
            request.Send(null);
        }
        #endregion

        #region verifyEmail
        public void ConfirmEmail(string code, Action<bool, string> onConfirmationCallback)
        {
            this.OnConfirmationCallback = onConfirmationCallback;

            // The request is kept so that a timeout can resend the same object.
            _confirmEmailReq = RequestBuilder.CreateRequest();
            _confirmEmailReq.SetEventKey("verifyAccount");
            _confirmEmailReq.SetEventAttribute("code", code);

            _confirmEmailReq.Send(OnConfirmResponse);
        }

        public void OnConfirmResponse(LogEventResponse response)
        {
            Debug.Log("GetVerifyAccountResponce:" + response.JSONString);

            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _confirmEmailReq.Send(OnConfirmResponse);
                    OnTimeoutOccured("verifyAccount", response.Errors);
                    return;
                }

                // Non-timeout errors do not call the confirmation callback.
                OnErrorOccured("verifyAccount", response.Errors);
                return;
            }

            // Only an explicit true isVerified confirms the email. A missing or false value
            // reports "wrong".
            bool? isVerified = response.ScriptData.GetBoolean("isVerified");

            if (response.ScriptData != null && isVerified != null && (bool)isVerified)
            {
                OnConfirmationCallback(true, string.Empty);
            }
            else
            {
                OnConfirmationCallback(false, "wrong");
            }
        }
        #endregion

        /// <summary>
        /// Asks which features are on for the running app version. The result arrives as an integer
        /// flag value.
        /// </summary>
        public void CheckFeaturesRequest(IntCallback featuresValueCallback)
        {
            _featuresValueCallback = featuresValueCallback;

            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("getEnabledFeatures");
            request.SetEventAttribute("version", Application.version);
            request.Send(FeatureSwitcherCallback);
        }

        private void FeatureSwitcherCallback(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    CheckFeaturesRequest(_featuresValueCallback);
                    OnTimeoutOccured("OnQuestsConfigResponse", response.Errors);
                    return;
                }
                OnErrorOccured("OnQuestsConfigResponse", response.Errors);
                return;
            }

            int? value = response.ScriptData.GetInt("flag");

            if (_featuresValueCallback != null)
            {
                // A reply without a flag value is passed on as 0.
                _featuresValueCallback(value ?? 0);
            }

        }

        /// <summary>
        /// Raised when the sumScore post succeeds, apart from the callback of PostLeaderBoardData,
        /// which follows the highScore post.
        /// </summary>
        public event Action EvScoresPosted;
        /// <summary>
        /// Sends two independent, durable requests: highScore, which carries the bundle, avatar and
        /// a fixed country of "UK", and sumScore, which carries the score only. Each is kept in its
        /// own field so that it can be resent alone on timeout.
        /// </summary>
        public void PostLeaderBoardData(int scores, string bundleId,ActionCallback callback = null)
        {
			_postLeaderBoardCallback = callback;

            _onLeaderboardScoresPostedReq = RequestBuilder.CreateRequest();
            _onLeaderboardScoresPostedReq.SetEventKey("highScore");
			_onLeaderboardScoresPostedReq.SetEventAttribute("score", scores);
			_onLeaderboardScoresPostedReq.SetEventAttribute("country", "UK");
            _onLeaderboardScoresPostedReq.SetEventAttribute("bundleId", bundleId);
            _onLeaderboardScoresPostedReq.SetEventAttribute("avatar", PlayerProfile.PlayerProfile.Instance.ProfilePicture);
            _onLeaderboardScoresPostedReq.SetDurable(true);
            _onLeaderboardScoresPostedReq.Send(OnLeaderboardScoresPosted);

            // This request does not wait for the first one, so the two replies can arrive in
            // either order.
            _onOverallLederBoardScoresPostedReq = RequestBuilder.CreateRequest();
            _onOverallLederBoardScoresPostedReq.SetEventKey("sumScore");
            _onOverallLederBoardScoresPostedReq.SetEventAttribute("score", scores);
            _onOverallLederBoardScoresPostedReq.SetDurable(true);
           _onOverallLederBoardScoresPostedReq.Send(OnOverallLederBoardScoresPosted);
		}

		private void OnOverallLederBoardScoresPosted(LogEventResponse response)
        {
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					// Resends only the sumScore request. The highScore post is unaffected.
					_onOverallLederBoardScoresPostedReq.Send(OnOverallLederBoardScoresPosted);
					OnTimeoutOccured("OnOverallLederBoardScoresPosted", response.Errors);
					return;
				}
				OnErrorOccured("OnOverallLederBoardScoresPosted", response.Errors);
				return;
			}
			Debug.Log("<color=green> LB Scores Posted</color> " + response.JSONString);
			if (EvScoresPosted != null)
            {
				EvScoresPosted();
			}
		}

		private void OnLeaderboardScoresPosted(LogEventResponse response)
        {
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_onLeaderboardScoresPostedReq.Send(OnLeaderboardScoresPosted);
					OnTimeoutOccured("OnLeaderboardScoresPosted", response.Errors);
					return;
				}
				OnErrorOccured("OnLeaderboardScoresPosted", response.Errors);
				return;
			}

			Debug.Log("<color=green> LB Scores Posted</color>");
            // The callback is not cleared, so a later post replaces it.
            if (_postLeaderBoardCallback != null)
            { 
                _postLeaderBoardCallback(true, null);
            }
        }
    }
}
