/*
 * Abstract base for push providers. Subclasses supply the OS name, token, initialization and
 * registration, and they call the protected raise helpers to fire TokenReceived and
 * MessageReceived with this instance as sender.
 */
using System;
using System.Collections;

using UnityEngine;

namespace MELLENIA.PushServices
{
    public abstract class PushProviderBase : MonoBehaviour, IPushProvider
    {
        public abstract string DeviceOS { get; }
        public abstract string PushToken { get; }
        public abstract void Init();
        public abstract void RegisterForRemoteNotifications();

        public event EventHandler TokenReceived;

        /// <summary>
        /// A null argument throws; when there are no subscribers the event is simply not raised.
        /// </summary>
        protected void RaiseTokenReceived(EventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (TokenReceived != null)
                TokenReceived(this, e);
        }

        protected void RaiseTokenReceived()
        {
            RaiseTokenReceived(EventArgs.Empty);
        }

        public event MessageReceivedEventHandler MessageReceived;

        protected void RaiseMessageReceived(MessageReceivedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (MessageReceived != null)
                MessageReceived(this, e);
        }

        /// <summary>
        /// Lets subclasses pass raw payload data. The null check runs before wrapping, so the error
        /// names the data argument.
        /// </summary>
        protected void RaiseMessageReceived(IDictionary data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            RaiseMessageReceived(new MessageReceivedEventArgs(data));
        }
    }
}
