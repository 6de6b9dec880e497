/*
 * Wraps a Java billing object through Unity's AndroidJavaObject, sending calls to it and exposing
 * its callbacks as C# events. The constructor creates the Java object, then a
 * GoogleBillingListener, subscribes to its four events and gives the Java side the listener's
 * GameObject name. Each listener event is re-raised here with this service as sender. Query
 * arguments travel as JSON strings, results come back through the events, and Dispose ends the
 * connection before releasing the listener and the Java object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

using Random = UnityEngine.Random;

namespace GoogleMobileServices.Billing
{
    public class GoogleBillingService : IDisposable
    {
        /// <summary>
        /// Strings for the sku type arguments; InApp is the default for both QuerySkuDetails and
        /// LaunchBillingFlow.
        /// </summary>
        public static class SkuType
        {
            public const string InApp = "inapp";
            public const string Subs = "subs";
        }

        private const string JavaClassName = "com.zalnevia.billing.BillingService";

        private readonly AndroidJavaObject _javaObject;
        private readonly IGoogleBillingListener _listener;

        public GoogleBillingService()
        {
            _javaObject = new AndroidJavaObject(JavaClassName);

            // Random.Range with ints excludes the upper bound, so the name ends in 100 to 999, for
            // example GoogleBillingListener_457.
            _listener = GoogleBillingListener.Create("GoogleBillingListener_" + Random.Range(100, 1000));
            _listener.BillingSetupFinished += Listener_BillingSetupFinished;
            _listener.BillingServiceDisconnected += Listener_BillingServiceDisconnected;
            _listener.PurchasesUpdated += Listener_PurchasesUpdated;
            _listener.ProductDetailsResponse += Listener_ProductDetailsResponse;

            // Called last, so the Java side is given the name only after all four handlers are
            // attached.
            SetListener(_listener.Name);
        }

        public event GoogleBillingResponseEventHandler<BillingResponse> BillingSetupFinished;
        public event EventHandler BillingServiceDisconnected;
        public event GoogleBillingResponseEventHandler<PurchasesUpdatedResponse> PurchasesUpdated;
        public event GoogleBillingResponseEventHandler<ProductDetailsResponse> ProductDetailsResponse;

        private void Listener_BillingSetupFinished(object sender, GoogleBillingResponseEventArgs<BillingResponse> e)
        {
            var eventHandler = BillingSetupFinished;

            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        /// <summary>
        /// Unlike the other forwarders, this passes EventArgs.Empty rather than the incoming
        /// argument.
        /// </summary>
        private void Listener_BillingServiceDisconnected(object sender, EventArgs e)
        {
            var eventHandler = BillingServiceDisconnected;

            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        private void Listener_PurchasesUpdated(object sender, GoogleBillingResponseEventArgs<PurchasesUpdatedResponse> e)
        {
            var eventHandler = PurchasesUpdated;

            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        private void Listener_ProductDetailsResponse(object sender, GoogleBillingResponseEventArgs<ProductDetailsResponse> e)
        {
            var eventHandler = ProductDetailsResponse;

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

        public void StartConnection()
        {
            _javaObject.Call("startConnection");
        }

        public void EndConnection()
        {
            _javaObject.Call("endConnection");
        }

        /// <summary>
        /// Packs both arguments into one JSON string: skuList {"a","b"} with the default type
        /// becomes {"skuList":["a","b"],"skuType":"inapp"}. Details arrive later through the
        /// ProductDetailsResponse event, not as a return value.
        /// </summary>
        public void QuerySkuDetails(string[] skuList, string skyType = SkuType.InApp)
        {
            var args = new Dictionary<string, object>
            {
                { "skuList", skuList },
                { "skuType", skyType }
            };

            var serializedArgs = JsonConvert.SerializeObject(args);

            _javaObject.Call("querySkuDetails", serializedArgs);
        }

        /// <summary>
        /// Returns the Java method's int result unchanged.
        /// </summary>
        public int LaunchBillingFlow(string skuId, string skuType = SkuType.InApp)
        {
            return _javaObject.Call<int>("launchBillingFlow", skuId, skuType);
        }

        #region Disposing
        /// <summary>
        /// IsConnected and EndConnection still need the Java object, so it is disposed last, after
        /// the handlers are removed and the listener's GameObject is destroyed.
        /// </summary>
        protected void DisposeManagedResources()
        {
            if (IsConnected())
            {
                EndConnection();
            }

            _listener.BillingSetupFinished -= Listener_BillingSetupFinished;
            _listener.BillingServiceDisconnected -= Listener_BillingServiceDisconnected;
            _listener.PurchasesUpdated -= Listener_PurchasesUpdated;
            _listener.ProductDetailsResponse -= Listener_ProductDetailsResponse;
            _listener.Dispose();

            _javaObject.Dispose();
        }

        protected void DisposeUnmanagedResources()
        { }

        /// <summary>
        /// Managed cleanup runs only when called from Dispose(); the finalizer path reaches only
        /// the empty unmanaged hook, and _disposed stops repeated runs.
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

        ~GoogleBillingService()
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
