/*
 * Runs a two-player poker room through GameSparks requests. The inviting player calls CreateRoom,
 * which logs an invite event for the other player and, once that returns, enters matchmaking in a
 * group keyed by its own user id. The invited player calls JoinRoom, which enters matchmaking with
 * the other player's id as the group, so both meet in one group when that id is the inviter's.
 * Match data is uploaded and fetched through log events keyed by match id, and fetched data is
 * parsed and published through EvDataReceived. The _otherPlayer field marks a session in progress
 * until ClearData resets it.
 */
using System;
using System.Collections.Generic;
using MELLENIA.BackendConnection;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace MELLENIA.RTPVP
{
    public class RTPVPConnection
    {
        private const string TAG = "RT_CN";
        /// <summary>
        /// Non-empty while a create or join is in progress; checked by AlreadyInProcess.
        /// </summary>
        private string _otherPlayer;
        private string _bundleID;
        private bool _isMaster;

        #region Events

        /// <summary>
        /// Raised with the parsed RTPVPGameData after a successful GetGameData; not raised when the
        /// response has errors.
        /// </summary>
        public event Action<object> EvDataReceived;

        #endregion

        #region Public methods

        /// <summary>
        /// Ignored while another session is active; call ClearData first to start a new one.
        /// </summary>
        public void CreateRoom(string otherPlayer, string bundleID)
        {
            if (AlreadyInProcess()) return;
            ConnectAsFirstPlayer(otherPlayer, bundleID);
        }

        public void JoinRoom(string otherPlayer)
        {
            Debug.Log("Join room");

            if (AlreadyInProcess()) return;
            ConnectAsSecondPlayer(otherPlayer);
        }

        /// <summary>
        /// Uploads game data for mactchId; the response is only logged.
        /// </summary>
        public void SendGameData(PlayerGame gameData, string mactchId)
        {
            FireSendGameData(gameData, mactchId);
        }

        /// <summary>
        /// Results arrive later through EvDataReceived, not as a return value.
        /// </summary>
        public void GetGameData(string mactchId)
        {
            Debug.Log("GetGameData");
            FireGetGameData(mactchId);
        }

        public void DeclineInvite(string inviterId)
        {
            FireGameInviteDeclinedRequest(inviterId);
        }

        #endregion

        #region Utils

        private bool AlreadyInProcess()
        {
            var alreadyInProcess = !string.IsNullOrEmpty(_otherPlayer);

            return alreadyInProcess;
        }

        private void ConnectAsFirstPlayer(string otherPlayer, string bundleID)
        {
            _bundleID = bundleID;
            _otherPlayer = otherPlayer;
            _isMaster = true;
            FireGameInviteRequest();
        }

        private void ConnectAsSecondPlayer(string otherPlayer)
        {
            Debug.Log("connect as 2");
            _otherPlayer = otherPlayer;
            _isMaster = false;
            FireMatchMakingRequest(_otherPlayer);
        }

        #endregion

        #region Inner

        /// <summary>
        /// Ends the session so that CreateRoom and JoinRoom are accepted again.
        /// </summary>
        internal void ClearData()
        {
            _otherPlayer = null;
            _isMaster = false;
		}
		
		/// <summary>
		/// Tears down a room this player created. It tells the other player the invite is declined,
		/// then sends a cancel for the matchmaking group keyed by this player's own id, the same
		/// group and short code used in OnGameInviteRequestSent.
		/// </summary>
		internal void DestroyFiredRoom()
		{
            FireGameInviteDeclinedRequest(_otherPlayer);
            MatchmakingRequest request = new MatchmakingRequest();
            request.SetMatchGroup(PlayerProfile.PlayerProfile.Instance.UserId);
            request.SetMatchShortCode("pokerRoom");
            request.SetAction("cancel");
            request.SetSkill(0);
            request.Send(OnMatchMakingRequestSent);


        }

        private void FireGameInviteDeclinedRequest(string inviterId)
        {
            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("pokerRoomDeclineInvite");
            request.SetEventAttribute("uid", inviterId);

            request.Send(OnGameInviteDeclineResponse);
        }

        private void OnGameInviteDeclineResponse(LogEventResponse response)
        {
            LogData("invite was declined. \n" + response.JSONString);
        }

        private void FireGameInviteRequest()
        {
            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("pokerRoomSendInvite");
            request.SetEventAttribute("uid", _otherPlayer);
            request.SetEventAttribute("bundleId", _bundleID);

            request.Send(OnGameInviteRequestSent);
        }

        /// <summary>
        /// Matchmaking starts only after the invite event returns, whatever the response holds, and
        /// it uses this player's id as the group.
        /// </summary>
        private void OnGameInviteRequestSent(LogEventResponse response)
        {
            FireMatchMakingRequest(PlayerProfile.PlayerProfile.Instance.UserId);
        }

        /// <summary>
        /// Both sides send skill 0 and the short code pokerRoom, so only the group code differs
        /// between callers.
        /// </summary>
        private void FireMatchMakingRequest(string groupCode)
        {
            MatchmakingRequest request = new MatchmakingRequest();
            request.SetMatchGroup(groupCode);
            request.SetMatchShortCode("pokerRoom");
            request.SetSkill(0);

            request.Send(OnMatchMakingRequestSent);
        }

        private void OnMatchMakingRequestSent(MatchmakingResponse response)
        {
            LogData("matchmaking sent \n have Errors: " + response.HasErrors);
        }

        /// <summary>
        /// Serializes a PlayerGame into one data attribute: a quiz list with one entry per quiz,
        /// the invitees, the bundle settings and both players' profiles.
        /// </summary>
        private void FireSendGameData(PlayerGame gameData, string matchId)
        {
            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("pokerRoomSetData");
            request.SetEventAttribute("name", matchId);

            GSRequestData data = new GSRequestData();

            var quiz = new List<GSRequestData>();

            // Round numbers are list positions. For example, two quizzes with three answers each
            // give rounds 0 and 1, each holding tracks with index 0, 1 and 2.
            for (int j = 0; j < gameData.Quizes.Count; j++)
            {
                GSRequestData q = new GSRequestData();
                q.AddNumber("round", j);
                q.AddNumber("validTrack", gameData.Quizes[j].RightTrackIndex);
                var items = new List<GSData>();

                for (int i = 0; i < gameData.Quizes[j].Answers.Count; i++)
                {
                    GSRequestData item = new GSRequestData();
                    item.AddString("author", gameData.Quizes[j].Answers[i].author);
                    item.AddString("name", gameData.Quizes[j].Answers[i].name);
                    item.AddString("shortCode", gameData.Quizes[j].Answers[i].code);
                    item.AddString("albumArtworkCode", gameData.Quizes[j].Answers[i].albumArtworkCode);
                    item.AddNumber("offset", gameData.Quizes[j].Answers[i].offset);
                    item.AddNumber("index", i);
                    items.Add(item);
                }

                q.AddObjectList("tracks", items);
                quiz.Add(q);
            }

            // Invitees are ordered player one, then player two, the same order as playerData
            // below.
            var invitees = new List<string> {gameData.playerOne.uid, gameData.playerTwo.uid};
            data.Add("invitees", invitees);
            data.Add("quiz", quiz);
            data.Add("bundleId", gameData.bundleId);
            data.Add("bundleLevel", gameData.level);
            data.Add("duration", gameData.trackDuration);

            List<GSRequestData> playerData = new List<GSRequestData>();
            var playerOne = new GSRequestData();
            playerOne.AddString("uid", gameData.playerOne.uid);
            playerOne.AddString("displayName", gameData.playerOne.displayName);
            playerOne.AddString("fbId", gameData.playerOne.fbId);
            playerOne.AddString("twId", gameData.playerOne.twId);
            playerOne.AddString("profilePicture", gameData.playerOne.profilePicture);
            playerData.Add(playerOne);

            var playerTwo = new GSRequestData();
            playerTwo.AddString("uid", gameData.playerTwo.uid);
            playerTwo.AddString("displayName", gameData.playerTwo.displayName);
            playerTwo.AddString("fbId", gameData.playerTwo.fbId);
            playerTwo.AddString("twId", gameData.playerTwo.twId);
            playerTwo.AddString("profilePicture", gameData.playerTwo.profilePicture);
            playerData.Add(playerTwo);
            data.Add("playerData", playerData);

            request.SetEventAttribute("data", data);

            request.Send(OnGameDataSent);
        }

        private void OnGameDataSent(LogEventResponse response)
        {
            LogData(response.JSONString);
        }

        private void FireGetGameData(string matchId)
        {
            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("pokerRoomGetData");
            request.SetEventAttribute("name", matchId);

            request.Send(OnGameDataReceived);
        }

        private void OnGameDataReceived(LogEventResponse response)
        {
            Debug.Log("OnGameDataReceived " + response);
            if (response.HasErrors)
            {
            }
            else
            {
                // JsonUtility maps the script data JSON onto RTPVPGameData, so its field names
                // must match that type's serialized fields.
                var gameData = JsonUtility.FromJson<RTPVPGameData>(response.ScriptData.JSON);
				
				if (EvDataReceived != null) EvDataReceived(gameData);
            }
        }

        /// <summary>
        /// Prefixes every message with [RT_CN] so that this class's logs can be filtered.
        /// </summary>
        private void LogData(string text, bool isError = false)
        {
            if (isError) Debug.LogError("[" + TAG + "] " + text);
            else Debug.Log("[" + TAG + "] " + text);
        }

        #endregion
    }
}
