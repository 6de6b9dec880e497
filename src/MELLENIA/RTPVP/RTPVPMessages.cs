/*
 * Turns GameSparks server messages into static C# events for the PvP flow. Start stores the
 * component as Instance and subscribes to script, match-found and match-not-found messages, and
 * OnDestroy unsubscribes. Script messages are routed by ExtCode to invite received, invite
 * declined or data inited, and any other code is only logged. Each event is raised only if it has
 * subscribers. Because the events are static, listeners don't need to hold the instance.
 */
using GameSparks.Api.Messages;
using System;
using UnityEngine;

namespace MELLENIA.RTPVP
{
    public class RTPVPMessages : MonoBehaviour
    {
        public static event Action EvRTPVPMatchNotFound;
        public static event Action<MatchFoundMessage> EvRTPVPOnMatchFound;
        public static event Action<string, string> EvRTPVPInviteReceived;
        public static event Action<string> EvRTPVPInviteDeclined;
        public static event Action EvRTPVPDataInited;

        public static RTPVPMessages Instance { get; private set; }

        /// <summary>
        /// Instance is set here in Start, so it is null until this component has started.
        /// </summary>
        void Start()
        {
            Instance = this;
            ScriptMessage.Listener += GetMessages;
            MatchNotFoundMessage.Listener += OnMatchNotFoundMessage;
            MatchFoundMessage.Listener += OnMatchFoundMessage;
        }

        /// <summary>
        /// The script and match listeners are removed here.
        /// </summary>
        void OnDestroy()
        {
            ScriptMessage.Listener -= GetMessages;
            MatchNotFoundMessage.Listener -= OnMatchNotFoundMessage;
            MatchFoundMessage.Listener -= OnMatchFoundMessage;
        }

        /// <summary>
        /// Routes on ExtCode; the invite cases read their fields from the message's Data.
        /// </summary>
        private void GetMessages(ScriptMessage message)
        {
            Debug.Log("<color=yellow>" + "<b>" + "MESSAGE:" + "</b>" + "</color>" + message.ExtCode + "\n" + message.JSONString);

            var data = message.Data;

            switch (message.ExtCode)
            {
                case "pokerRoomInvitation":
                    OnInviteReceived(data);
                    break;
                case "pokerRoomDataInited":
                    OnRoomDataInitedReceived();
                    break;
                case "pokerRoomInviteDeclined":
                    OnInviteDeclined(data);
                    break;

                default:
                    Debug.Log("<color=yellow>" + "<b>" + "unhandled message code: " + "</b>" + "</color>" + message.ExtCode + "\n" + message.JSONString);
                    break;
            }
        }

        private void OnRoomDataInitedReceived()
        {
            if (EvRTPVPDataInited != null)
            {
                EvRTPVPDataInited();
            }
        }

        /// <summary>
        /// Passes the inviter's id and the bundle id from the message data to listeners.
        /// </summary>
        private void OnInviteReceived(GameSparks.Core.GSData data)
        {
            string inviter = data.GetString("inviter");
            string bundleId = data.GetString("bundleId");

            if (EvRTPVPInviteReceived != null)
            {
                EvRTPVPInviteReceived(inviter, bundleId);
            }
        }

        private void OnInviteDeclined(GameSparks.Core.GSData data)
        {
            string inviter = data.GetString("inviter");
            if (EvRTPVPInviteDeclined != null)
            {
                EvRTPVPInviteDeclined(inviter);
            }
        }

        private void OnMatchNotFoundMessage(MatchNotFoundMessage message)
        {
            Debug.Log("<color=yellow>" + "<b>" + "MESSAGE:" + "</b>" + "</color>\n" + message.JSONString);

            if (EvRTPVPMatchNotFound != null)
            {
                EvRTPVPMatchNotFound();
            }
        }

        /// <summary>
        /// The whole message is passed on; RTPVPModule uses it to build the RT session.
        /// </summary>
        private void OnMatchFoundMessage(MatchFoundMessage message)
        {
            Debug.Log("<color=yellow>" + "<b>" + "MESSAGE:" + "</b>" + "</color>\n" + message.JSONString);

            if (EvRTPVPOnMatchFound != null)
            {
                EvRTPVPOnMatchFound(message);
            }
        }
    }
}
