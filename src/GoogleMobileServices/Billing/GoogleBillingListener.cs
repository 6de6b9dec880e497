/*
 * Receives billing callbacks as JSON strings on a persistent GameObject, turns them into typed
 * responses and raises one C# event per callback. Each public On* method logs its raw argument,
 * deserializes it with Json.NET and hands the result to the matching protected Raise method, which
 * wraps it in GoogleBillingResponseEventArgs. Create builds the GameObject whose name is exposed
 * through Name, and GoogleBillingService gives that name to its Java object. Dispose destroys the
 * GameObject once; later calls do nothing.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace GoogleMobileServices.Billing
{
    public class GoogleBillingListener : MonoBehaviour, IGoogleBillingListener, IDisposable
    {
        /// <summary>
        /// DontDestroyOnLoad keeps the GameObject, and the event subscriptions on its component,
        /// alive across scene loads; the caller owns it and must call Dispose to destroy it.
        /// </summary>
        public static IGoogleBillingListener Create(string name)
        {
            GameObject gameObject = new GameObject(name);
            GoogleBillingListener component = gameObject.AddComponent<GoogleBillingListener>();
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

        public event GoogleBillingResponseEventHandler<BillingResponse> BillingSetupFinished;
        public event EventHandler BillingServiceDisconnected;
        public event GoogleBillingResponseEventHandler<PurchasesUpdatedResponse> PurchasesUpdated;
        public event GoogleBillingResponseEventHandler<ProductDetailsResponse> ProductDetailsResponse;

        /// <summary>
        /// Each Raise method copies the event delegate to a local first, so a handler removed
        /// between the null check and the call cannot turn the call into a null invocation.
        /// </summary>
        protected void RaiseBillingSetupFinished(BillingResponse response)
        {
            var eventHandler = BillingSetupFinished;

            if (eventHandler != null)
            {
                eventHandler(this, new GoogleBillingResponseEventArgs<BillingResponse>(response));
            }
        }

        protected void RaiseBillingServiceDisconnected()
        {
            var eventHandler = BillingServiceDisconnected;

            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        protected void RaisePurchasesUpdated(PurchasesUpdatedResponse response)
        {
            var eventHandler = PurchasesUpdated;

            if (eventHandler != null)
            {
                eventHandler(this, new GoogleBillingResponseEventArgs<PurchasesUpdatedResponse>(response));
            }
        }

        protected void RaiseProductDetailsResponse(ProductDetailsResponse response)
        {
            var eventHandler = ProductDetailsResponse;

            if (eventHandler != null)
            {
                eventHandler(this, new GoogleBillingResponseEventArgs<ProductDetailsResponse>(response));
            }
        }

        public void OnBillingSetupFinished(string args)
        {
            Debug.LogFormat("[{0}] OnBillingSetupFinished: {1}", Name, args);

            var response = JsonConvert.DeserializeObject<BillingResponse>(args);
            RaiseBillingSetupFinished(response);
        }

        public void OnBillingServiceDisconnected(string args)
        {
            Debug.LogFormat("[{0}] OnBillingServiceDisconnected: {1}", Name, args);

            RaiseBillingServiceDisconnected();
        }

        public void OnPurchasesUpdated(string args)
        {
            Debug.LogFormat("[{0}] OnPurchasesUpdated: {1}", Name, args);

            var response = JsonConvert.DeserializeObject<PurchasesUpdatedResponse>(args);

            // Only a success code of 0 rewrites the list: each entry's Data string is parsed as a
            // GooglePurchase, which then gets the original Signature and Data copied back. Other
            // codes pass the list through as deserialized, and the event is raised in every case.
            if (response.ResponseCode == 0)
            {
                var purchases = response.Purchases;

                if (purchases != null)
                {
                    for (int i = 0; i < purchases.Count; i++)
                    {
                        var item = purchases[i];

                        try
                        {
                            var newItem = JsonConvert.DeserializeObject<GooglePurchase>(item.Data);
                            newItem.Signature = item.Signature;
                            newItem.Data = item.Data;
                            purchases[i] = newItem;
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);

                            // An entry whose Data fails to parse is dropped, and stepping i back
                            // keeps the next entry, now moved into slot i, from being skipped.
                            // With three entries and a failure at index 1, i goes to 0, then the
                            // loop moves it to 1, which now holds the former third entry.
                            purchases.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
            RaisePurchasesUpdated(response);
        }

        public void OnSkuDetailsResponse(string args)
        {
            Debug.LogFormat("[{0}] OnSkuDetailsResponse: {1}", Name, args);

            var response = JsonConvert.DeserializeObject<ProductDetailsResponse>(args);
            RaiseProductDetailsResponse(response);
        }

        #region Disposing
        private bool _disposed = false;

        /// <summary>
        /// Runs only on the Dispose() path; the finalizer passes false and skips it.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            Destroy(gameObject);
        }

        protected virtual void DisposeUnmanagedResources()
        { }

        /// <summary>
        /// The _disposed flag makes a second Dispose a no-op.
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

        ~GoogleBillingListener()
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
