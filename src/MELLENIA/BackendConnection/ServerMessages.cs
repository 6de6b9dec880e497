/*
 * Routes server-pushed GameSparks messages to game actions. ServerMessages becomes the static
 * Instance in Start, subscribes to the script and challenge message listeners there, and
 * unsubscribes on destroy. Script messages trigger friend, friend-request or content reloads
 * according to ExtCode. Challenge end messages reload the challenge list after two seconds and
 * report a result to PlayerProfile; if the game is not yet loaded, the result is queued until
 * OnProfileReceived. TimeOutController separately tracks application focus and reports a timeout
 * once the app has held focus for more than ten seconds.
 */
using System.Collections.Generic;
using GameSparks.Api.Messages;
using UnityEngine;
using MELLENIA.Gameplay;
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;
using MELLENIA.PlayerProfile;
#pragma warning disable 0618 // Ignore warning about GameSparks.Api.Config

namespace MELLENIA.BackendConnection
{
    public class ServerMessages : MonoBehaviour
    {
        /// <summary>
        /// Challenge results that arrived before the game finished loading; OnProfileReceived
        /// drains them.
        /// </summary>
        private List<UnhandledMessage> unhandledMessages = new List<UnhandledMessage>();

        public static ServerMessages Instance { get; private set; }

        // Use this for initialization
        public void Start()
        {
            // Instance stays null until Unity calls Start, so code that reads
            // ServerMessages.Instance earlier gets null.
            Instance = this;
            // These listeners are static events, so each subscription here must be matched by its
            // removal in Ondestroy, or a destroyed component would still be referenced and called.
            ScriptMessage.Listener += GetMessages;
            ChallengeAcceptedMessage.Listener += OnChallengeAcceptedMessage;
            ChallengeDeclinedMessage.Listener += OnChallengeDeclinedMessage;
            ChallengeIssuedMessage.Listener += OnChallengeIssuedMessage;
            ChallengeWonMessage.Listener += OnChallengeWonMessage;
            ChallengeLostMessage.Listener += OnChallengeLostMessage;
            ChallengeDrawnMessage.Listener += OnChallengeDrawnMessage;
            ChallengeStartedMessage.Listener += OnChallengeStartedMessage;
            ChallengeChatMessage.Listener += OnChallengeChatMessage;
        }

        private void OnDestroy()
        {
            Ondestroy();
        }

        /// <summary>
        /// Unity calls only a method named OnDestroy, which forwards here to unsubscribe.
        /// </summary>
        public void Ondestroy()
        {
            ScriptMessage.Listener -= GetMessages;
            ChallengeAcceptedMessage.Listener -= OnChallengeAcceptedMessage;
            ChallengeDeclinedMessage.Listener -= OnChallengeDeclinedMessage;
            ChallengeIssuedMessage.Listener -= OnChallengeIssuedMessage;
            ChallengeWonMessage.Listener -= OnChallengeWonMessage;
            ChallengeLostMessage.Listener -= OnChallengeLostMessage;
            ChallengeDrawnMessage.Listener -= OnChallengeDrawnMessage;
            ChallengeStartedMessage.Listener -= OnChallengeStartedMessage;
            ChallengeChatMessage.Listener -= OnChallengeChatMessage;
        }

        public void GetMessages(ScriptMessage message)
        {
            Debug.LogFormat("<color=yellow><b>MESSAGE</b></color>: {0}\r\nTitle: {1}\r\nSummary: {2}\r\nJSON: {3}",
                message.ExtCode, message.Title, message.Summary, message.JSONString);

            // Unknown ExtCodes are only logged. Each reload passes null as its callback.
            switch (message.ExtCode)
            {
                case "friendRequestMessage":
                    ServerConnection.Instance.GetFriendRequests(null);
                    break;
                case "friendAcceptedMessage":
                // Both an accepted and a removed friendship reload the full friend list.
                case "friendRemovedMessage":
                    ServerConnection.Instance.LoadPlayerFriendsRequest(null);
                    break;
                case "bundlesChangedMessage":
                    ServerConnection.Instance.SendContentDataRequest(null);
                    break;
            }
        }


        /// <summary>
        /// Walks the queue from last to first and removes each entry after handling it, so three
        /// queued results are reported as entries 2, 1 and 0, newest first. Removing from the end
        /// keeps the remaining indices valid during the loop.
        /// </summary>
        public void OnProfileReceived()
        {
            if (unhandledMessages.Count > 0)
            {
                for (int i = unhandledMessages.Count - 1; i > -1; i--)
                {
                    SendShowChallengeEndedView(unhandledMessages[i].scriptData, unhandledMessages[i].won, unhandledMessages[i].bundleId);
                    unhandledMessages.RemoveAt(i);
                }
            }
        }

        private void OnChallengeAcceptedMessage(ChallengeAcceptedMessage message)
        {
            Debug.Log("<color=yellow><b>MESSAGE:</b></color>" + message.Summary + "\n" + message.Title + "\n" + message.JSONString);
            var data = new Dictionary<string, System.Object>();
            data.Add("messageDescOnly", MELLENIA.Utils.Singleton<Localization>.Instance.Get(message.Message));
            GUI.GUISystem.Instance.ShowView("Message", data);
        }

        private void OnChallengeDeclinedMessage(ChallengeDeclinedMessage message)
        {
            Debug.Log("<color=yellow><b>MESSAGE:</b></color>" + message.Summary + "\n" + message.Title + "\n" + message.JSONString);
            // Invoke calls LoadChallenges by name after two seconds, so renaming that method
            // breaks this call without a compile error.
            Invoke("LoadChallenges", 2f);

            // A declined challenge is reported with won set to true, as the won and drawn handlers
            // also do; only the lost handler passes false.
            SendShowChallengeEndedView(message.Challenge.ScriptData, true, message.Challenge.ScriptData.GetString("bundleId"));
        }

        private void OnChallengeIssuedMessage(ChallengeIssuedMessage message)
        {
            Debug.Log("<color=yellow><b>MESSAGE:</b></color>" + message.Summary + "\n" + message.Title + "\n" + message.JSONString);
            Invoke("LoadChallenges", 2f);
        }

        private void OnChallengeWonMessage(ChallengeWonMessage message)
        {
            Debug.Log("<color=yellow><b>MESSAGE:</b></color>" + message.Summary + "\n" + message.Title + "\n" + message.JSONString);
            Invoke("LoadChallenges", 2f);
            SendShowChallengeEndedView(message.Challenge.ScriptData, true, message.Challenge.ScriptData.GetString("bundleId"));
        }

        private void OnChallengeLostMessage(ChallengeLostMessage message)
        {
            Debug.Log("<color=yellow><b>MESSAGE:</b></color>" + message.Summary + "\n" + message.Title + "\n" + message.JSONString);
            Invoke("LoadChallenges", 2f);
            SendShowChallengeEndedView(message.Challenge.ScriptData, false, message.Challenge.ScriptData.GetString("bundleId"));
        }

        private void OnChallengeDrawnMessage(ChallengeDrawnMessage message)
        {
            Debug.Log("<color=yellow><b>MESSAGE:</b></color>" + message.Summary + "\n" + message.Title + "\n" + message.JSONString);
            Invoke("LoadChallenges", 2f);
            SendShowChallengeEndedView(message.Challenge.ScriptData, true, message.Challenge.ScriptData.GetString("bundleId"));
        }

        private void OnChallengeStartedMessage(ChallengeStartedMessage message)
        {
            Debug.Log("<color=yellow><b>MESSAGE:</b></color>" + message.Summary + "\n" + message.Title + "\n" + message.JSONString);
        }

        private void OnChallengeChatMessage(ChallengeChatMessage message)
        {
            Debug.Log("<color=yellow><b>MESSAGE:</b></color>" + message.Summary + "\n" + message.Title + "\n" + message.JSONString);
            // The local player's own chat is not shown to them.
            if (message.Who.Equals(ServerConnection.Instance.GamesparkUserId))
            {
                return;
            }
            var data = new Dictionary<string, System.Object>();
            data.Add("messageDescOnly", MELLENIA.Utils.Singleton<Localization>.Instance.Get(message.Message));
            GUI.GUISystem.Instance.ShowView("Message", data);
        }

        /// <summary>
        /// Holds the three arguments of a deferred SendShowChallengeEndedView call.
        /// </summary>
        private struct UnhandledMessage
        {
            public GameSparks.Core.GSData scriptData;
            public bool won;
            public string bundleId;
            public UnhandledMessage(GameSparks.Core.GSData scriptData, bool won, string bundleId)
            {
                this.won = won;
                this.scriptData = scriptData;
                this.bundleId = bundleId;
            }
        }

        /// <summary>
        /// gameData is a JSON string inside the challenge script data and is parsed as PlayerGame.
        /// PvP games return before anything else, so they are neither reported nor queued.
        /// Otherwise the result goes to PlayerProfile.OnGameFinished when NewEntryPoint reports the
        /// game loaded, and into unhandledMessages when it does not.
        /// </summary>
        private void SendShowChallengeEndedView(GameSparks.Core.GSData scriptData, bool won, string bundleId)
        {
            
            Debug.Log(scriptData.GetString("gameData"));
            PlayerGame playerData = JsonUtility.FromJson<PlayerGame>(scriptData.GetString("gameData"));
            if (playerData.ispvp)
            {
                Debug.Log("SKIPPED PVP");
                return;
            }
            if (Utils.UnitySingleton<NewEntryPoint>.Instance.GameLoaded)
            {
                PlayerProfile.PlayerProfile.Instance.OnGameFinished(won, bundleId);
            }
            else
            {
                unhandledMessages.Add(new UnhandledMessage(scriptData, won, bundleId));
            }
        }

        /// <summary>
        /// Reloads challenges in the ISSUED, RECEIVED and RUNNING states, with no callback.
        /// </summary>
        private void LoadChallenges()
        {
            List<string> states = new List<string>()
            {
                "ISSUED",
                "RECEIVED",
                "RUNNING"
            };
            ServerConnection.Instance.LoadPlayerChallenges(states, null);
        }

    }
}


/// <summary>
/// The static Instance is set in Awake, so until a TimeOutController has woken, IsTimeout logs an
/// error and returns false.
/// </summary>
public class TimeOutController : MonoBehaviour
{
    protected static TimeOutController Instance;
    
    protected bool hasFocus;
    protected System.DateTime lostFocusDate;
    protected System.DateTime getFocusDate = System.DateTime.Now;
    public static bool IsTimeout
    {
        get
        {
            // Logs whether Instance is null, together with the computed result, as an error on
            // every read.
            Debug.LogError("timeout " + (Instance == null) + " " + (Instance != null && Instance.hasFocus && (System.DateTime.Now - Instance.getFocusDate).TotalSeconds > 10));
            if (Instance == null)
            {
                Debug.LogError(" there is no timeout controller yet");
                return false;
            }
            // True only while the app has focus and more than ten seconds have passed since focus
            // was last gained, or since Awake. For example, focus regained 12 seconds ago gives
            // true, 5 seconds ago gives false, and any read while unfocused gives false.
            return Instance.hasFocus && (System.DateTime.Now - Instance.getFocusDate).TotalSeconds > 10;
        }
    }

    void Awake()
    {
        Instance = this;
        hasFocus = true;
        getFocusDate = System.DateTime.Now;
    }

    /// <summary>
    /// Unity calls this on focus changes; each regain of focus restarts the ten-second window that
    /// IsTimeout measures.
    /// </summary>
    void OnApplicationFocus(bool value)
    {
        hasFocus = value;
        if (value)
        {
            getFocusDate = System.DateTime.Now;
        }
        else
        {
            lostFocusDate = System.DateTime.Now;
        }
    }
}
