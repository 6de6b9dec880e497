/*
 * Billing response carrying the list of product details parsed from the items key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GoogleMobileServices.Billing
{
    public class ProductDetailsResponse : BillingResponse
    {
        [JsonProperty("items")]
        public List<ProductDetails> Items { get; set; }
    }
}
