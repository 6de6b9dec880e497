/*
 * Android push provider built on the GCM plugin. Init installs the callbacks, and
 * RegisterForRemoteNotifications starts registration with the sender ids. The registered callback
 * stores the id as the push token and raises TokenReceived. Incoming GCM messages are logged and
 * forwarded as MessageReceived.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA.PushServices
{
    public class PushProviderAndriod : PushProviderBase
    {
        /// <summary>
        /// Null until GCM reports a registration id in OnGCMRegistered.
        /// </summary>
        private string _pushToken;

        public override string DeviceOS
        {
            get { return "ANDROID"; }
        }

        public override string PushToken
        {
            get { return _pushToken; }
        }

        private string[] SENDER_IDS = new string[]
        {
            "YOUR_GCM_SENDER_ID"
        };

        /// <summary>
        /// PushNotificationModule calls this from Awake, before any registration request can be
        /// made through it.
        /// </summary>
        public override void Init()
        {
            GCM.Initialize();
            GCM.SetErrorCallback(OnGCMErrorOcured);
            GCM.SetMessageCallback(OnGCMMessage);
            GCM.SetRegisteredCallback(OnGCMRegistered);
            GCM.SetUnregisteredCallback(OnGCMUnregistered);
            GCM.SetDeleteMessagesCallback(OnGCMMessageDeleted);
        }

        public override void RegisterForRemoteNotifications()
        {
            GCM.Register(SENDER_IDS);    
        }

        #region GCM Events

        void OnGCMErrorOcured(string errorId)
        {
            Debug.LogError("ERR: " + errorId);
        }

        void OnGCMMessage(Dictionary<string, object> table)
        {
            string dbg = "MSG: \n";
            foreach (var pair in table.Keys)
            {
                dbg += pair + " : " + table[pair] + "\n";
                Debug.Log(dbg);
            }
            // The dictionary goes to the IDictionary overload, which wraps it in
            // MessageReceivedEventArgs.
            RaiseMessageReceived(table);
        }

        void OnGCMRegistered(string registrationId)
        {
            _pushToken = registrationId;
            RaiseTokenReceived();
        }

        void OnGCMUnregistered(string registrationId)
        {
        }

        void OnGCMMessageDeleted(int total)
        {
        }


        #endregion
    }
}
