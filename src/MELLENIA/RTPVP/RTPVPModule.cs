/*
 * Coordinates the real-time PvP flow between server messages, the room connection and one
 * RTPVPGameplay at a time. Init must run first: it subscribes to the RTPVPMessages events and
 * creates a fresh RTPVPConnection. The inviting side calls StartGame, which keeps the game data
 * and creates a room. The invited side fetches a profile for each incoming invite and joins a room
 * on accept. When a match is found, a gameplay object is created, as master if game data is held;
 * the master sends the game data once its room exists, and the data-inited message fetches that
 * data for the gameplay's SetGameData.
 */
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.LocalizationModule;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using GameSparks.Api.Messages;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA.RTPVP
{
    public class RTPVPModule : Singleton<RTPVPModule>
    {
        public static event Action<ClientData, string> EvInviteReceived;

        public event Action<string, int> DataInited;

        public static event Action EvMatchNotFound;
        public static event Action EvMatchFound;

        private RTPVPMessages _messages;
        private RTPVPConnection _connection;

        private RTPVPGameplay _RTGameplay;

        private string _bundleID;
        private string _otherPlayerId;

        /// <summary>
        /// Non-null only on the side that called StartGame; it decides the master role and which
        /// bundle energy is charged for.
        /// </summary>
        public PlayerGame _gameData;

        private List<ClientData> _inviters;
        private string _inviterId;

        /// <summary>
        /// Replaces any earlier connection, detaching the old data handler first, and starts an
        /// empty inviter list.
        /// </summary>
        public void Init()
        {
            _messages = RTPVPMessages.Instance;
            RTPVPMessages.EvRTPVPInviteReceived += OnInviteReceived;
            RTPVPMessages.EvRTPVPInviteDeclined += OnInviteDeclinedByOtherPlayer;
            RTPVPMessages.EvRTPVPOnMatchFound += OnMatchFoundMessage;
            RTPVPMessages.EvRTPVPMatchNotFound += OnMatchNotFoundMessage;
            RTPVPMessages.EvRTPVPDataInited += OnRTPVPDataInited;

            if (_connection != null)
            {
                _connection.EvDataReceived -= OnDataReceived;
                _connection = null;
            }

            _connection = new RTPVPConnection();
            _connection.EvDataReceived += OnDataReceived;

            _inviters = new List<ClientData>();
        }

        /// <summary>
        /// Stores the other player and the game before creating the room, then shows the waiting
        /// view with the second player's display name.
        /// </summary>
        public void StartGame(string otherPlayerId, PlayerGame game)
        {
            Debug.Log("duration: " + game.trackDuration);

            _otherPlayerId = otherPlayerId;
            _gameData = game;

            _connection.CreateRoom(_otherPlayerId, game.bundleId);

            GUISystem.Instance.Navigate("RTBattleWait", new Dictionary<string, object> { { "otherPlayer", game.playerTwo.displayName } }, false, false);
        }

        public void AcceptInvite( string uid)
        {
            OnInviteAccepted(uid);
        }

        public void DeclineInvite(string uid)
        {
            OnInviteDeclined(uid);
        }

        /// <summary>
        /// Cancels the room this side created, clears the match state and leaves the waiting view
        /// with a message.
        /// </summary>
        public void DeclineMyInvite()
        {
            _connection.DestroyFiredRoom();

            ClearData();

            GUISystem.Instance.NavigateBack();

            var messageView = new Dictionary<string, object>();
            messageView.Add("messageDescOnly", Singleton<Localization>.Instance.Get("youDeclinedRTInvitation"));
            GUISystem.Instance.ShowView("Message", messageView);
        }

        internal void EndGame()
        {
            ClearData();
        }

        /// <summary>
        /// Resets the match: forgets the opponent and game data, disposes the current gameplay, and
        /// lets the connection clear its own data. _bundleID and the inviter list are kept.
        /// </summary>
        private void ClearData()
        {
            Debug.Log("ClearData()");

            _otherPlayerId = null;
            _gameData = null;

            if (_RTGameplay != null)
            {
                _RTGameplay.Dispose();
                _RTGameplay = null;
            }

            if (_connection != null)
            {
                _connection.ClearData();
            }
        }

        #region Invitation

        private void OnInviteReceived(string inviter, string bundleId)
        {
            _inviterId = inviter;
            _bundleID = bundleId;
            RequestInviterProfile(inviter, bundleId);
        }

        /// <summary>
        /// When the request fails, it is repeated with the same inviter and bundle, and this
        /// continues for as long as it keeps failing.
        /// </summary>
        private void RequestInviterProfile(string inviter, string bundleId)
        {
            ServerConnection.Instance.GetOtherPlayerProfile(inviter, (isSuccess, loadedData) =>
            {
                _inviterId = inviter;
                _bundleID = bundleId;
                OnInviterProfileReceived(isSuccess, loadedData);
            });
        }

        /// <summary>
        /// On success, the inviter's profile is added to the inviter list and passed to listeners
        /// along with the bundle id.
        /// </summary>
        private void OnInviterProfileReceived(bool isSuccess, object loadedData)
        {
            if (isSuccess)
            {
                var data = loadedData as OtherPlayerResponseData;
                _inviters.Add(data.profile);

                if (EvInviteReceived != null)
                {
                    EvInviteReceived(data.profile, _bundleID);
                }
            }
            else
            {
                RequestInviterProfile(_inviterId, _bundleID);
            }
        }

        private void OnInviteDeclined(string uid)
        {
            Debug.Log("OnInviteDeclined " + uid);

            _inviters.RemoveAll(i => i.UserId == uid);

            _connection.DeclineInvite(uid);
        }

        /// <summary>
        /// _otherPlayerId is set only by StartGame, so null means this side was invited and has the
        /// invite popup open; otherwise this side is in the waiting view StartGame opened.
        /// </summary>
        private void OnInviteDeclinedByOtherPlayer(string uid)
        {
            Debug.Log("OnInviteDeclinedByOtherPlayer " + uid);

            if (_otherPlayerId == null)
            {
                GUISystem.Instance.HidePopup("RTBattleInvite");
            }
            else
            {
                GUISystem.Instance.NavigateBack();
            }

            _inviters.RemoveAll(i => i.UserId == uid);

            ClearData();

            _otherPlayerId = null;

            var messageView = new Dictionary<string, object>();
            messageView.Add("messageDescOnly", Singleton<Localization>.Instance.Get("matchDecline"));
            GUISystem.Instance.ShowView("Message", messageView);
        }

        /// <summary>
        /// Any gameplay left from an earlier match is cleared before joining the inviter's room.
        /// </summary>
        private void OnInviteAccepted(string uid)
        {
            if(_RTGameplay != null)
            {
                ClearData();
            }

            _inviters.RemoveAll(i => i.UserId == uid);

            _connection.JoinRoom(uid);
        }

        #endregion


        /// <summary>
        /// The decline is sent with _otherPlayerId before ClearData sets it to null.
        /// </summary>
        private void OnMatchNotFoundMessage()
        {
            Debug.Log("Match Not Found");

            if (EvMatchNotFound != null)
            {
                EvMatchNotFound();
            }

            _connection.DeclineInvite(_otherPlayerId);

            ClearData();

            GUISystem.Instance.NavigateBack();

            var messageView = new Dictionary<string, object>();
            messageView.Add("messageDescOnly", Singleton<Localization>.Instance.Get("notFoundMatch"));
            GUISystem.Instance.ShowView("Message", messageView);
        }

        private void OnMatchFoundMessage(MatchFoundMessage message)
        {
            Debug.Log("Match Found");

            Debug.Log("_gameData != null " + (_gameData != null));

            // The side holding game data is master and uses the match id as its room name. The
            // other side has no room name, and only the master listens for room creation.
            if (_gameData != null)
            {
                _RTGameplay = new RTPVPGameplay(message, true, message.MatchId);
            }
            else
            {
                _RTGameplay = new RTPVPGameplay(message, false, string.Empty);
            }

            if (_gameData != null)
            {
                _RTGameplay.EvOnRoomCreated += GP_EvOnRoomCreated;
            }

            if (EvMatchFound != null)
            {
                EvMatchFound();
            }

            var data = new Dictionary<string, object>
            {
                { "ctrl", _RTGameplay }
            };
            GUISystem.Instance.Navigate("RTBattleLoading", data, true, true);

            // Energy is charged for the inviter's own game bundle, or for _bundleID on the invited
            // side.
            if (!PlayerProfile.PlayerProfile.Instance.Subscribed)
            {
                var bundle = MELLENIAContentProvider.Instance.GetBundle(_gameData != null ? _gameData.bundleId : _bundleID);
                if (bundle != null && bundle.energy > 0)
                {
                    Singleton<EnergyController>.Instance.ReduceEnergy(bundle.energy);
                }
            }
        }

        /// <summary>
        /// Once the master's room exists, the master sends the game data under the match id.
        /// </summary>
        private void GP_EvOnRoomCreated()
        {
            _connection.SendGameData(_gameData, _RTGameplay.MatchId);
        }

        /// <summary>
        /// Needs a gameplay created from the match-found message, because its MatchId selects the
        /// data to fetch.
        /// </summary>
        private void OnRTPVPDataInited()
        {
            Debug.Log("OnRTPVPDataInited");
            Debug.Log(" co " + (_connection == null));
            Debug.Log(" gp " + (_RTGameplay == null));
            Debug.Log(" mi " + (_RTGameplay.MatchId == null));

            _connection.GetGameData(_RTGameplay.MatchId);

            Debug.Log("OnRTPVPDataInited");
        }

        /// <summary>
        /// Hands the fetched match data to the gameplay, then tells listeners the bundle id and
        /// level.
        /// </summary>
        private void OnDataReceived(object obj)
        {
            Debug.Log("OnDataReceived ");

            var data = obj as RTPVPGameData;

            _RTGameplay.SetGameData(data);

            if (DataInited != null)
            {
                DataInited(data.bundleId, data.bundleLevel);
            }
        }
    }
}
