/*
 * Wraps a Java games object through AndroidJavaObject and reports its connection callback as a C#
 * event. The constructor creates the Java object and a GamesServiceListener, subscribes to the
 * listener's Connected event, then passes the listener's GameObject name to the Java side. Calls
 * such as Connect and GetDisplayName go straight to the Java object, and Dispose disconnects if
 * needed before releasing the listener and then the Java object.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GoogleMobileServices.Games
{
    public class GamesService : IDisposable
    {
        static GamesService _current = null;
        /// <summary>
        /// Creates one shared instance on first read and returns it afterwards; the constructor
        /// stays public, so other instances can still exist beside it.
        /// </summary>
        public static GamesService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new GamesService();
                }
                return _current;
            }
        }

        private const string JavaClassName = "com.zalnevia.games.GamesService";

        private readonly AndroidJavaObject _javaObject;
        private readonly IGamesServiceListener _listener;

        public GamesService()
        {
            _javaObject = new AndroidJavaObject(JavaClassName);

            // The suffix is an int from 100 to 999, since Random.Range excludes its upper bound.
            _listener = GamesServiceListener.Create("GamesServiceListener_" + Random.Range(100, 1000));
            _listener.Connected += Listener_Connected;

            SetListener(_listener.Name);
        }

        public event EventHandler Connected;

        private void Listener_Connected(object sender, EventArgs e)
        {
            var eventHandler = Connected;

            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        private void SetListener(string name)
        {
            _javaObject.Call("setListener", name);
        }

        public bool IsConnected()
        {
            return _javaObject.Call<bool>("isConnected");
        }

        public void Connect()
        {
            _javaObject.Call("connect");
        }

        public void Disconnect()
        {
            _javaObject.Call("disconnect");
        }

        public String GetDisplayName()
        {
            return _javaObject.Call<String>("getDisplayName");
        }

        #region Disposing
        /// <summary>
        /// The Java object is disposed last because IsConnected and Disconnect above still call
        /// into it.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            if (IsConnected())
            {
                Disconnect();
            }

            _listener.Connected -= Listener_Connected;
            _listener.Dispose();

            _javaObject.Dispose();
        }

        protected virtual void DisposeUnmanagedResources()
        { }

        /// <summary>
        /// Only Dispose() runs the managed cleanup; the finalizer passes false, and _disposed turns
        /// repeats into no-ops.
        /// </summary>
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
        private bool _disposed = false;

        ~GamesService()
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
