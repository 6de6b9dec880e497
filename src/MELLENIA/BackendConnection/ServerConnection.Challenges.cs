/*
 * Sends challenge-related requests to the GameSparks backend and turns the replies into game-side
 * results: listing the player's head-to-head challenges, creating, accepting, declining, scoring,
 * updating and nudging them, plus random-opponent lookup, icon callbacks and batched analytics.
 * Each operation stores its callback, and usually its request, in a class field, sends the
 * request, and handles the reply in a paired private method. On a timeout, most handlers resend
 * the stored request or call the public method again, then report through OnTimeoutOccured; other
 * errors go to OnErrorOccured and the callback is not invoked. Because this state lives in single
 * fields, a second call of the same operation before its reply arrives replaces the first call's
 * callback and request. Most success handlers call the callback with true and then set its field
 * to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using System.Text;
using MELLENIA.Callbacks;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using MELLENIA.Constants;
using MELLENIA.Utils;
using UnityEngine.UI;
using GameSparks.RT;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace MELLENIA.BackendConnection
{
    public partial class ServerConnection
    {
        #region #===# Load Player Challenge #===#

        /// <summary>
        /// Asks the server for up to AppConstants.ChallengesCount challenges with short code h2h in
        /// the given states.
        /// </summary>
        public void LoadPlayerChallenges(List<string> states, ActionCallback callback)
        {
            // Kept in fields so the reply handler, and a timeout retry, can reach them. The
            // handler uses the states list again to build its result buckets.
            _loadChallengesCallback = callback;
            _states = states;

            ListChallengeRequest request = new ListChallengeRequest();
            request.SetShortCode("h2h");
            request.SetStates(states);
            request.SetEntryCount(Singleton<AppConstants>.Instance.ChallengesCount);
            request.Send(OnLoadPlayerChallengesResponse);
        }

        /// <summary>
        /// Turns the challenge list into a dictionary keyed by state, stores it on the player
        /// profile and passes it to the callback.
        /// </summary>
        private void OnLoadPlayerChallengesResponse(ListChallengeResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    // Retries by calling the public method again with the same states and
                    // callback, which rebuilds and resends the request.
                    LoadPlayerChallenges(_states, _loadChallengesCallback);
                    OnTimeoutOccured("OnLoadPlayerChallengesResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnLoadPlayerChallengesResponse", response.Errors);
                }

                // On any error path no result is built and the callback is neither called nor
                // cleared.
                return;
            }

            // Every requested state gets a key, even if its list stays empty, so callers can index
            // any state they asked for. A repeated state in the list makes Dictionary.Add throw
            // before anything is parsed.
            Dictionary<string, List<PlayerGame>> result = new Dictionary<string, List<PlayerGame>>();
            foreach (string state in _states)
                result.Add(state, new List<PlayerGame>());

            foreach (ListChallengeResponse._Challenge item in response.ChallengeInstances)
            {
                // Entries with no script data, or with an empty JSON object, carry no game and are
                // skipped.
                string challengeData = item.ScriptData != null ? item.ScriptData.JSON : null;
                if (string.IsNullOrEmpty(challengeData) || challengeData.Equals("{}"))
                    continue;

                try
                {
                    // The script data is a wrapper whose gameData field holds the game as a JSON
                    // string, so it is parsed in a second step. skippedUids and customMatchState
                    // are taken from the wrapper, not from the inner game.
                    ResponseChallenge responseChallenge = JsonUtility.FromJson<ResponseChallenge>(item.ScriptData.JSON);

                    PlayerGame game = JsonUtility.FromJson<PlayerGame>(responseChallenge.gameData);
                    game.skippedUids = responseChallenge.skippedUids;
                    game.challengeInstanceId = item.ChallengeId;

                    // The game's own customMatchState from gameData is kept unless the wrapper
                    // supplies one.
                    if (responseChallenge.customMatchState != null)
                        game.customMatchState = responseChallenge.customMatchState;

                    // The state is mapped from the current user's side. As challenger, ISSUED and
                    // RUNNING both become ISSUED, so a RUNNING challenge the user started is
                    // listed under ISSUED. As the challenged player, ISSUED becomes RECEIVED, so
                    // the same server state lands in different buckets for the two players.
                    if (item.Challenger.Id == GamesparkUserId)
                    {
                        if (item.State == "ISSUED" || item.State == "RUNNING")
                            game.challengeState = "ISSUED";
                        else
                            game.challengeState = item.State;
                    }
                    else
                    {
                        if (item.State == "ISSUED")
                            game.challengeState = "RECEIVED";
                        else
                            game.challengeState = item.State;
                    }

                    // Games whose mapped state was not requested are dropped. For example, with
                    // states ISSUED and RUNNING, an ISSUED challenge received by this user maps to
                    // RECEIVED and is not returned.
                    if (result.ContainsKey(game.challengeState))
                        result[game.challengeState].Add(game);
                }
                catch (Exception e)
                {
                    //ParseException With Player 
                    Debug.Log("Error Occured while parse player data : \n" + e);
                }
            }

            // The profile and the callback receive the same dictionary instance.
            PlayerProfile.PlayerProfile.Instance.SetChallenges(result);

            if (_loadChallengesCallback != null)
                _loadChallengesCallback(true, result);

            _loadChallengesCallback = null;
        }

        #endregion

        #region #===# Ignore Challenge #===#

        /// <summary>
        /// Logs a durable hideChallenge event for the given challenge id. No callback is taken, and
        /// a successful reply does nothing further.
        /// </summary>
        public void SendIgnoreChallengeReqeust(string challengeId)
        {
            _ignoreChallengeReq = RequestBuilder.CreateRequest();
            _ignoreChallengeReq.SetEventKey("hideChallenge");
            _ignoreChallengeReq.SetEventAttribute("challengeId", challengeId);
            _ignoreChallengeReq.SetDurable(true);
            _ignoreChallengeReq.Send(OnIgnoreChallengeResponse);
        }

        private void OnIgnoreChallengeResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    // The request is kept in a field so a timeout can resend it without rebuilding
                    // it.
                    _ignoreChallengeReq.Send(OnIgnoreChallengeResponse);
                    OnTimeoutOccured("OnIgnoreChallengeResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnIgnoreChallengeResponse", response.Errors);
                }

                return;
            }
        }

        #endregion

        #region #===# Start Challenge #===#

        /// <summary>
        /// Creates a head-to-head challenge against playerTwo's uid. It sends the whole game as
        /// JSON, along with the bundle, the level and player one's disc total, and marks the match
        /// P1_ISSUED. Both playerOne and playerTwo must be set, because the log line and the
        /// attributes read them.
        /// </summary>
        public void StartChallenge(ActionCallback callback, PlayerGame game)
        {
            Debug.LogFormat("<color=green>Starting Challenge for <b>P1 '{0}'</b> vs. <b>P2 '{1}'</b>.</color>",
                game.playerOne.displayName,
                game.playerTwo.displayName);

            _startChallengeCallback = callback;

            _createChallengeRequest = RequestBuilder.CreateRequest();
            _createChallengeRequest.SetEventKey("createH2hChallenge");
            _createChallengeRequest.SetEventAttribute("uid", game.playerTwo.uid);
            // The game is serialized at this moment, so later changes to the object are not sent,
            // even when a timeout resends this request.
            _createChallengeRequest.SetEventAttribute("gameData", JsonUtility.ToJson(game));
            _createChallengeRequest.SetEventAttribute("bundleId", game.bundleId);
            _createChallengeRequest.SetEventAttribute("level", game.level);
            _createChallengeRequest.SetEventAttribute("playerOneScores", game.playerOne.totalDiscs);

            _createChallengeRequest.SetEventAttribute("customMatchState", "P1_ISSUED");

            _createChallengeRequest.Send(OnStartChallengeResponse);

        }

        private void OnStartChallengeResponse(LogEventResponse response)
        {
            Debug.Log("OnChallengeDataSetted.JSON:" + response.JSONString);

            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _createChallengeRequest.Send(OnStartChallengeResponse);             //Until get response - it will continue to send request.
                    OnTimeoutOccured("OnStartChallengeResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnStartChallengeResponse", response.Errors);
                }

                return;
            }

            // If the success callback throws, the catch calls the same callback again with false,
            // so one reply can produce both a true and a false call.
            try
            {
                if (_startChallengeCallback != null)
                    _startChallengeCallback(true, null);

            }
            catch (Exception)
            {
                if (_startChallengeCallback != null)
                    _startChallengeCallback(false, null);
            }

            _startChallengeCallback = null;
        }

        #endregion

        #region #===# Set Challenge Scores #===#

        /// <summary>
        /// Posts player two's disc total and the full game on the challenge so the server can
        /// settle the outcome. newBattleFlow is sent as 1, as the decline request also does.
        /// </summary>
        public void SetScoresOnChallenge(ActionCallback callback, PlayerGame game)
        {
            Debug.LogFormat("<color=green>Setting Challenge scores Result for <b>'{0}'</b>.</color>",
                game.challengeInstanceId);

            _completeChallengeCallback = callback;
            _gameToSendResults = game;

            _setScoreAndCalculateOutcomeRequest = new LogChallengeEventRequest();
            _setScoreAndCalculateOutcomeRequest.SetEventKey("setScoreAndCalculateOutcome");
            _setScoreAndCalculateOutcomeRequest.SetChallengeInstanceId(_gameToSendResults.challengeInstanceId);
            _setScoreAndCalculateOutcomeRequest.SetEventAttribute("playerTwoScores", _gameToSendResults.playerTwo.totalDiscs);
            _setScoreAndCalculateOutcomeRequest.SetEventAttribute("gameData", JsonUtility.ToJson(_gameToSendResults));
            _setScoreAndCalculateOutcomeRequest.SetEventAttribute("newBattleFlow", 1);
            _setScoreAndCalculateOutcomeRequest.SetDurable(true);
            _setScoreAndCalculateOutcomeRequest.Send(OnSetScoresOnChallengeResponse);
        }

        /// <summary>
        /// On success this response calls _completeChallengeCallback with true and then clears it.
        /// </summary>
        private void OnSetScoresOnChallengeResponse(LogChallengeEventResponse response)
        {
            // The raw reply is logged before the error check, so failed replies are logged too.
            Debug.Log("OnSetScoresOnChallengeResponse.JSON:" + response.JSONString);

            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _setScoreAndCalculateOutcomeRequest.Send(OnSetScoresOnChallengeResponse);       //Until get response - it will continue to send request.
                    OnTimeoutOccured("OnSetScoresOnChallengeResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnSetScoresOnChallengeResponse", response.Errors);
                }

                return;
            }

            Debug.Log("<color=green>OnSetScoresOnChallengeResponse success</color>");

            if (_completeChallengeCallback != null)
                _completeChallengeCallback(true, null);

            _completeChallengeCallback = null;
        }

        #endregion

        #region #===# Seen Challenge #===#

        /// <summary>
        /// Sends a durable seenChallengeResult event for the game's challenge instance id. Only
        /// that id is read from the game.
        /// </summary>
        public void SeenChallengeResult(ActionCallback callback, PlayerGame game)
        {
            Debug.LogFormat("<color=green>Seen Challenge Result for <b>'{0}'</b>.</color>",
                game.challengeInstanceId);

            _seenChallengeResultCallback = callback;

            _seenChallengeResultRequest = new LogChallengeEventRequest();
            _seenChallengeResultRequest.SetEventKey("seenChallengeResult");
            _seenChallengeResultRequest.SetChallengeInstanceId(game.challengeInstanceId);
            _seenChallengeResultRequest.SetDurable(true);
            _seenChallengeResultRequest.Send(OnSeenChallengeResultResponse);
        }

        private void OnSeenChallengeResultResponse(LogChallengeEventResponse response)
        {
            Debug.Log("OnSeenChallengeResultResponse.JSON:" + response.JSONString);

            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _seenChallengeResultRequest.Send(OnSeenChallengeResultResponse);       //Until get response - it will continue to send request.
                    OnTimeoutOccured("OnSeenChallengeResultResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnSeenChallengeResultResponse", response.Errors);
                }

                return;
            }

            Debug.Log("<color=green>OnSeenChallengeResultResponse success</color>");
        }

        #endregion

        #region #===# Random Player #===#

        /// <summary>
        /// Asks the server for a random user to challenge. The optional callback receives a
        /// PlayerData, or false with null if reading the reply throws.
        /// </summary>
        public void GetRandomPlayerRequest(ActionCallback randomPlayerCallback = null)
        {
            _getRandomPlayerCallback = randomPlayerCallback;

            LogEventRequest request = RequestBuilder.CreateRequest();
            request.SetEventKey("getRandomUserToChallenge");
            request.Send(GetRandomPlayerResponse);
        }

        private void GetRandomPlayerResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    // Calling the public method again rebuilds the request and stores the same
                    // callback again.
                    GetRandomPlayerRequest(_getRandomPlayerCallback);
                    OnTimeoutOccured("GetRandomPlayerResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("GetRandomPlayerResponse", response.Errors);
                }

                return;
            }

            try
            {
                // If ScriptData is null, this access throws and the catch reports false with null.
                // The avatar value is stored as profilePicture.
                PlayerData randPlayer = new PlayerData();
                randPlayer.displayName = response.ScriptData.GetString("displayName");
                randPlayer.fbId = response.ScriptData.GetString("fbId");
                randPlayer.uid = response.ScriptData.GetString("uid");
                randPlayer.profilePicture = response.ScriptData.GetString("avatar");

                // A callback that throws here also lands in the catch, so it is called a second
                // time, with false.
                if (_getRandomPlayerCallback != null)
                    _getRandomPlayerCallback(true, randPlayer);
            }
            catch (System.Exception e)
            {
                Debug.Log("Error Occured while parse player data :" + e);
                
                if (_getRandomPlayerCallback != null)
                    _getRandomPlayerCallback(false, null);
            }

            _getRandomPlayerCallback = null;
        }

        #endregion

        #region #===# Accept Challenge #===#

        /// <summary>
        /// Accepts the challenge with a durable AcceptChallengeRequest for the given instance id.
        /// On success the callback gets true with no data.
        /// </summary>
        public void AcceptChallenge(ActionCallback callback, string challengeId)
        {
            _acceptChallengeCallback = callback;

            _acceptChallengeRequest = new AcceptChallengeRequest();
            _acceptChallengeRequest.SetChallengeInstanceId(challengeId);
            _acceptChallengeRequest.SetDurable(true);
            _acceptChallengeRequest.Send(OnAcceptChallengeCallback);
        }

        private void OnAcceptChallengeCallback(AcceptChallengeResponse response)
        {
            Debug.Log("OnSetScoresOnChallengeResponse.JSON:" + response.JSONString);

            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _acceptChallengeRequest.Send(OnAcceptChallengeCallback);       //Until get response - it will continue to send request.
                    OnTimeoutOccured("OnAcceptChallengeCallback", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnAcceptChallengeCallback", response.Errors);
                }

                return;
            }

            Debug.Log("<color=green>OnSetScoresOnChallengeResponse success</color>");

            if (_acceptChallengeCallback != null)
                _acceptChallengeCallback(true, null);

            _acceptChallengeCallback = null;
        }

        #endregion
       
        #region Decline Challenge
        // ACCEPT DECLINE REQUESTS

        public void DeclineChallenge(ActionCallback callback, PlayerGame challenge)
        {
            // Declines through a durable declineChallenge event keyed by challengeInstanceId, with
            // newBattleFlow set to 1. Only the instance id is read from the challenge.
            _declineChallengeCallback = callback;

            _declineChallengeRequest = new LogEventRequest();
            _declineChallengeRequest.SetEventKey("declineChallenge");
            _declineChallengeRequest.SetEventAttribute("challengeInstanceId", challenge.challengeInstanceId);
            _declineChallengeRequest.SetEventAttribute("newBattleFlow", 1);
            _declineChallengeRequest.SetDurable(true);
            _declineChallengeRequest.Send(OnDeclineChallengeCallback);
        }

        private void OnDeclineChallengeCallback(LogEventResponse response)
        {
            Debug.Log("OnDeclineChallengeCallback.JSON:" + response.JSONString);

            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _declineChallengeRequest.Send(OnDeclineChallengeCallback);       //Until get response - it will continue to send request.
                    OnTimeoutOccured("OnDeclineChallengeCallback", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnDeclineChallengeCallback", response.Errors);
                }

                return;
            }

            Debug.Log("<color=green>OnDeclineChallengeCallback success</color>");

            if (_declineChallengeCallback != null)
                _declineChallengeCallback(true, null);

            _declineChallengeCallback = null;
        }


        /// <summary>
        /// Sends a durable declineAcknowledge event for the challenge. It follows the same flow as
        /// DeclineChallenge but has its own callback and request fields, so both can be pending at
        /// once.
        /// </summary>
        public void DeclineAcknowledge(ActionCallback callback, PlayerGame challenge)
        {
            _acknowledgeDeclineCallback = callback;

            _acknowledgeDeclineRequest = new LogEventRequest();
            _acknowledgeDeclineRequest.SetEventKey("declineAcknowledge");
            _acknowledgeDeclineRequest.SetEventAttribute("challengeInstanceId", challenge.challengeInstanceId);
            _acknowledgeDeclineRequest.SetDurable(true);
            _acknowledgeDeclineRequest.Send(OnDeclineAcknowledgeCallback);
        }

        private void OnDeclineAcknowledgeCallback(LogEventResponse response)
        {
            Debug.Log("OnDeclineAcknowledgedCallback.JSON:" + response.JSONString);

            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _acknowledgeDeclineRequest.Send(OnDeclineAcknowledgeCallback);       //Until get response - it will continue to send request.
                    OnTimeoutOccured("OnDeclineAcknowledgedCallback", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnDeclineAcknowledgedCallback", response.Errors);
                }

                return;
            }

            Debug.Log("<color=green>OnDeclineAcknowledgedCallback success</color>");

            if (_acknowledgeDeclineCallback != null)
                _acknowledgeDeclineCallback(true, null);

            _acknowledgeDeclineCallback = null;
        }

        #endregion

        #region Update Challenge
        //UPDATE CHALLENGE REQUESTS - NEED IT TO SAVE CHALLENGE WHEN USER ADDS SKIP / LOSE CURRENCY ON CHALLENGE

        public void UpdateChallenge(PlayerGame game)
        {
            // The request is a local, so nothing keeps it for a resend. The reply is only logged.
            LogEventRequest updateChallengeReq = RequestBuilder.CreateRequest();
            updateChallengeReq.SetEventKey("updateChallenge");
            updateChallengeReq.SetEventAttribute("challengeId", game.challengeInstanceId);
            updateChallengeReq.SetEventAttribute("gameData", JsonUtility.ToJson(game));
            updateChallengeReq.SetDurable(true);
            updateChallengeReq.Send(UpdateChallengeResponse);
        }

        public void UpdateChallengeResponse(GameSparks.Api.Responses.LogEventResponse response)
        {
            Debug.Log("UpdateChallengeResponse  " + response.JSONString);
        }

        #endregion

        #region Set Challenge Custom Match State
        
        /// <summary>
        /// Sets a custom match state string on a challenge, such as the P1_ISSUED that
        /// StartChallenge sends. On success it calls the optional parameterless callback.
        /// </summary>
        public void SetChallengeCustomMatchState(
            string challengeInstanceId,
            string customState,
            SimpleCallback callback = null)
        {
            Debug.LogFormat("<color=green>Challenge <b>'{0}'</b> updating state to <b>'{1}'</b>.</color>",
                challengeInstanceId, customState);

            _setChallengeCustomMatchStateCallback = callback;

            _setChallengeCustomMatchStateRequest = new LogChallengeEventRequest();
            _setChallengeCustomMatchStateRequest.SetChallengeInstanceId(challengeInstanceId);
            _setChallengeCustomMatchStateRequest.SetEventKey("setCustomMatchState");
            _setChallengeCustomMatchStateRequest.SetEventAttribute("customMatchState", customState);
            _setChallengeCustomMatchStateRequest.SetDurable(true);
            _setChallengeCustomMatchStateRequest.Send(SetChallengeCustomMatchStateResponse);
        }

        private void SetChallengeCustomMatchStateResponse(LogChallengeEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _setChallengeCustomMatchStateRequest.Send(SetChallengeCustomMatchStateResponse);
                    OnTimeoutOccured("SetChallengeCustomMatchStateResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("SetChallengeCustomMatchStateResponse", response.Errors);
                }

                return;
            }

            Debug.Log("<color=green>SetChallengeCustomMatchStateResponse success</color>");

            if (_setChallengeCustomMatchStateCallback != null) _setChallengeCustomMatchStateCallback();
        }

        #endregion
        
        /// <summary>
        /// Posts a chat message on the challenge, built from the localized nudgeMessage format with
        /// the player's display name as argument {0}. The reply is only logged.
        /// </summary>
        public void NudgeChallenge(ActionCallback callback, string challengeID)
        {
            Debug.Log("NDGE ON CHALLENGE " + challengeID);

            var chatRequest = new ChatOnChallengeRequest();
            chatRequest.SetChallengeInstanceId(challengeID);
            chatRequest.SetMessage(string.Format(Singleton<LocalizationModule.Localization>.Instance.Get("nudgeMessage"),
                PlayerProfile.PlayerProfile.Instance.DisplayName));
            chatRequest.Send(OnNudgeResponse);
        }

        void OnNudgeResponse(ChatOnChallengeResponse obj)
        {
            Debug.Log(obj.JSONString);
        }
        #region #===# Load Player Icon #===#

        /// <summary>
        /// Registers the callback under fbId in a lazily created dictionary of lists, then starts a
        /// coroutine that calls back at the end of the frame. No image is fetched here, and the
        /// callbacks receive true with null.
        /// </summary>
        public void LoadPlayerIcon(string fbId, ActionCallback callback)
        {
            if (_iconLoadedCallBacks == null)
                _iconLoadedCallBacks = new Dictionary<string, List<ActionCallback>>();

            if (!_iconLoadedCallBacks.ContainsKey(fbId))
                _iconLoadedCallBacks.Add(fbId, new List<ActionCallback>());

            _iconLoadedCallBacks[fbId].Add(callback);

            CoroutineHelper.StartCorotine(LoadPLayerIconCorotine(fbId));
        }

        private IEnumerator LoadPLayerIconCorotine(string id)
        {
            yield return new WaitForEndOfFrame();

            // The list for the id is never emptied, so each call's coroutine runs every callback
            // registered for that id so far. For example, two calls for one id in the same frame
            // start two coroutines, and each callback is invoked twice.
            foreach (ActionCallback calback in _iconLoadedCallBacks[id])
            {
                if (calback != null)
                    calback(true, null);
            }
        }
        #endregion
        #region #===# Analytics Request #===#

        /// <summary>
        /// Sends one analytics event inside a durable logMultiAnalytics request whose data is a
        /// list of event objects. Passing an empty eventType sends only the merged queued events,
        /// or nothing if none were found.
        /// </summary>
        public void AnalyticsReqeust(string eventType, Dictionary<string, object> parameters)
        {
            Debug.Log("<color=#656565ff>[AnalyticsReqeust] " + eventType + "\n</color>");

            var parameterList = new List<GSData>();
            // While offline, earlier analytics requests wait in the durable queue. Their event
            // lists are pulled out and folded into this request, so the queue holds fewer, larger
            // requests.
            if (!Singleton<AppModes>.Instance.IsOnline)
            {
                var queueList = GS.Instance.DurableQueueEntries;
                // Walking from the last index down means a removal can only shift entries already
                // visited. A queued batch is merged only if it has fewer than 200 events. For
                // example, with queued batches of 150 and 250, the 150 batch is taken and removed,
                // the 250 batch stays, and adding the new event gives a request of 151 events.
                for (int i = GS.Instance.DurableQueueEntries.Count - 1; i >= 0; i--)
                {
                    {
                        if (queueList[i].GetString("eventKey") == "logMultiAnalytics")
                        {
                            var analyticsList = queueList[i].GetGSDataList("data");
                            if (analyticsList != null && analyticsList.Count < 200)
                            {
                                parameterList.AddRange(analyticsList);
                                GS.Instance.RemoveDurableQueueEntry(queueList[i]);
                            }
                        }
                    }
                }

                // At most one merge coroutine is pending at a time. It sweeps the queue again two
                // seconds later.
                if (analyticsMergeCoroutine == null)
                    analyticsMergeCoroutine = CoroutineHelper.StartCorotine(MergeAnalyticsRequests());
            }

            _logMultiAnalyticsRequest = RequestBuilder.CreateRequest();
            _logMultiAnalyticsRequest.SetEventKey("logMultiAnalytics");
            // A non-empty eventType always adds its event. With an empty eventType and nothing
            // merged, the method returns before sending.
            if (!string.Equals(eventType, string.Empty))
                parameterList.Add(GetAnalyticsGSData(eventType, parameters));
            else if (parameterList.Count == 0)
                return;

            _logMultiAnalyticsRequest.SetEventAttribute("data", parameterList);
            _logMultiAnalyticsRequest.SetDurable(true);
            _logMultiAnalyticsRequest.Send(OnAnalyticsResponce);
        }

        /// <summary>
        /// Two seconds after it starts, calls AnalyticsReqeust with an empty eventType to fold
        /// queued batches together. The field is still set during that call, so the call does not
        /// schedule another merge. The field is cleared afterwards so a later offline call can
        /// start a new one.
        /// </summary>
        protected IEnumerator MergeAnalyticsRequests()
        {
            yield return new WaitForSeconds(2f);
            AnalyticsReqeust(string.Empty, null);
            analyticsMergeCoroutine = null;
        }

        /// <summary>
        /// Builds an object with eventId and data, where each parameter value is stored as a string
        /// through ToString and a null value becomes the text null. For example, level 3 and win
        /// null become "3" and "null". parameters must not be null, and the empty-eventType path
        /// never reaches this method.
        /// </summary>
        protected GSRequestData GetAnalyticsGSData(string eventType, Dictionary<string, object> parameters)
        {
            GSRequestData js_data = new GSRequestData();
            GSRequestData jd_param = new GSRequestData();
            foreach (string item in parameters.Keys)
            {
                if (parameters[item] == null) jd_param.AddString(item, "null");
                else jd_param.AddString(item, parameters[item].ToString());
            }

            js_data.AddString("eventId", eventType);
            js_data.AddObject("data", jd_param);

            return js_data;
        }

        /// <summary>
        /// A timeout resends whatever request the field holds when the reply arrives, which is the
        /// most recently built analytics request.
        /// </summary>
        private void OnAnalyticsResponce(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _logMultiAnalyticsRequest.Send(OnAnalyticsResponce);

                    OnTimeoutOccured("OnAnalyticsResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnAnalyticsResponse", response.Errors);
                }

                return;
            }
        }
        #endregion
    }
}
