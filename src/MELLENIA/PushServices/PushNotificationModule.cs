/*
 * Connects the device push provider to the game. On Awake it attaches the Android provider,
 * subscribes to its token and message events and initializes it. When the provider reports a
 * registration token, the token goes to DeltaDNA and to the game server, and the server's reply is
 * kept in PlayerPrefs. Incoming messages pass straight through to this module's own
 * MessageReceived event. Awake must have run before any public method is called, because each one
 * reads the provider set there.
 */
using System;
using System.Collections.Generic;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.Utils;
using DeltaDNA;
using UnityEngine;

namespace MELLENIA.PushServices
{
    public class PushNotificationModule : MonoBehaviour
    {
        public const string GAMEPLAY_SOLO = "GAMEPLAY_SOLO";

        public const string GAMEPLAY_H2H = "GAMEPLAY_H2H";

        public const string ENERGY = "ENERGY";

        public const string PUSHES_SHOWN_KEY = "PUSHES_SHOWN_KEY";

        /// <summary>
        /// PlayerPrefs key under which the server's reply to a token upload is stored.
        /// </summary>
        private const string ServerPushIdKey = "5af9b6e4b62f235dd27635ce4a626fa9";

        private IPushProvider _currentProvider;

        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Set in Awake; if several instances wake, the last one to do so wins.
        /// </summary>
        public static PushNotificationModule Instance { get; private set; }

        #region inner

        private void Awake()
        {
            Instance = this;
            // The Android build's provider (GCM).
            _currentProvider = gameObject.AddComponent<PushProviderAndriod>();
            if (_currentProvider != null)
            {
                _currentProvider.TokenReceived += HandleTokenReceived;
                _currentProvider.MessageReceived += HandleMessageReceived;
                _currentProvider.Init();
            }
        }

        public void RegisterForRemoteNotifications()
        {
            _currentProvider.RegisterForRemoteNotifications();
        }

        /// <summary>
        /// Callback for the server upload; it stores the reply whenever it is non-null, without
        /// looking at isSuccess.
        /// </summary>
        public void ReceivedBackendToken(bool isSuccess, object loadedData)
        {
            if (loadedData != null)
            {
                PlayerPrefs.SetString(ServerPushIdKey, loadedData.ToString());
            }
        }

        /// <summary>
        /// Re-uploads the token the provider already holds; nothing is sent while that token is
        /// null or empty.
        /// </summary>
        public void ResendTokenIfExists()
        {
            var currentToken = _currentProvider.PushToken;
            if (!string.IsNullOrEmpty(currentToken))
            {
                SendTokenToBackend(currentToken, _currentProvider.DeviceOS);
            }
        }

        private void RaiseMessageReceived(MessageReceivedEventArgs e)
        {
            if (MessageReceived != null)
                MessageReceived(this, e);
        }

        #endregion

        #region Util

        private void HandleTokenReceived(object sender, EventArgs e)
        {
            var provider = (IPushProvider) sender;
            // Only the provider created in Awake may trigger an upload.
            if (provider != _currentProvider)
            {
                return;
            }
            string token = provider.PushToken;
            if (!string.IsNullOrEmpty(token))
            {
                SendTokenToBackend(token, provider.DeviceOS);
            }
        }

        private void HandleMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var data = e.Data;
            if (data != null)
            {   
            }
            RaiseMessageReceived(e);
        }

        private void SendTokenToBackend(string token, string deviceOS)
        {
            Debug.Log("SendTokenToBackend : " + token);
            DDNA.Instance.PushNotificationToken = token;
            ServerConnection.Instance.SendPushTokenToBackend(token, deviceOS, ReceivedBackendToken);
        }

        #endregion


        #region Public functions

        /// <summary>
        /// Shows the PushEnable popup, with key passed under "from", at most once, because a
        /// persisted flag is set after showing it. If a token already exists, the flag is set first
        /// and the popup is skipped. For example, flag 0 and no token shows the popup, and every
        /// later call does nothing.
        /// </summary>
        public void TryRegisterForPushes(string key)
        {
            Debug.Log("TryRegisterForPushes");
            var shownPush = PlayerPrefs.GetInt(PUSHES_SHOWN_KEY, 0);
            if (!string.IsNullOrEmpty(_currentProvider.PushToken))
            {
                shownPush = 1;
                PlayerPrefs.SetInt(PUSHES_SHOWN_KEY, 1);
            }

            if (shownPush == 0)
            {
                var data = new Dictionary<string, object>();
                data.Add("from", key);
                GUISystem.Instance.ShowPopup("PushEnable", data);
                PlayerPrefs.SetInt(PUSHES_SHOWN_KEY, 1);
            }
        }

        #endregion
    }
}
