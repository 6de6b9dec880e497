/*
 * Declares the push contract: a delegate for received messages and IPushProvider. IPushProvider
 * exposes the device OS and push token and raises an event when a token or a message arrives.
 */
using System;

namespace MELLENIA.PushServices
{
    public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);

    /// <summary>
    /// A platform's push notification service.
    /// </summary>
    public interface IPushProvider
    {
        string DeviceOS { get; }

        string PushToken { get; }

        void Init();

        void RegisterForRemoteNotifications();

        event EventHandler TokenReceived;

        event MessageReceivedEventHandler MessageReceived;
    }
}
