/*
 * Billing response carrying the purchases list, which GoogleBillingListener rewrites when
 * responseCode is 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GoogleMobileServices.Billing
{
    public class PurchasesUpdatedResponse : BillingResponse
    {
        [JsonProperty("purchases")]
        public List<GooglePurchase> Purchases { get; set; }
    }
}
