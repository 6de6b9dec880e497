/*
 * Receives the games connection callback as a string on a persistent GameObject and raises
 * Connected. Create builds the GameObject, keeps it across scene loads and returns the component,
 * whose Name is the GameObject's name; Dispose destroys that GameObject once.
 */
using System;
using UnityEngine;

namespace GoogleMobileServices.Games
{
    public class GamesServiceListener : MonoBehaviour, IGamesServiceListener, IDisposable
    {
        public static IGamesServiceListener Create(string name)
        {
            GameObject gameObject = new GameObject(name);
            GamesServiceListener component = gameObject.AddComponent<GamesServiceListener>();
            DontDestroyOnLoad(gameObject);
            return component;
        }

        public string Name
        {
            get
            {
                return gameObject.name;
            }
        }

        public event EventHandler Connected;

        /// <summary>
        /// The string argument is only logged; handlers always get EventArgs.Empty, read through a
        /// local copy of the delegate so a concurrent unsubscribe cannot null it between check and
        /// call.
        /// </summary>
        public void OnConnected(string value)
        {
            Debug.LogFormat("[{0}] OnConnected: {1}", Name, value);

            var eventHandler = Connected;

            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        #region Disposing
        private bool _disposed = false;

        protected virtual void DisposeManagedResources()
        {
            Destroy(gameObject);
        }

        protected virtual void DisposeUnmanagedResources()
        { }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    DisposeManagedResources();
                }
                DisposeUnmanagedResources();
                _disposed = true;
            }
        }

        ~GamesServiceListener()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Disposing
    }
}
