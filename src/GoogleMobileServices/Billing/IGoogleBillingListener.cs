using System;

namespace GoogleMobileServices.Billing
{
    /// <summary>
    /// The object, named Name, that the Java billing plugin sends its answers to.
    /// </summary>
    public interface IGoogleBillingListener : IDisposable
    {
        string Name { get; }

        event GoogleBillingResponseEventHandler<BillingResponse> BillingSetupFinished;
        event EventHandler BillingServiceDisconnected;
        event GoogleBillingResponseEventHandler<PurchasesUpdatedResponse> PurchasesUpdated;
        event GoogleBillingResponseEventHandler<ProductDetailsResponse> ProductDetailsResponse;
    }
}
