/*
 * Holds the integer responseCode field read from billing JSON messages.
 */
using Newtonsoft.Json;

namespace GoogleMobileServices.Billing
{
    public class BillingResponse
    {
        [JsonProperty("responseCode")]
        public int ResponseCode { get; set; }
    }
}
