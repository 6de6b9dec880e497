/*
 * Holds one purchase parsed from JSON, with its raw JSON text and signature kept beside the parsed
 * fields.
 */
using Newtonsoft.Json;

namespace GoogleMobileServices.Billing
{
    public class GooglePurchase
    {
        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        [JsonProperty("packageName")]
        public string PackageName { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("purchaseTime")]
        public long PurchaseTime { get; set; }

        private string _token;

        [JsonProperty("token")]
        public string Token
        {
            get
            {
                return GetToken();
            }
            set
            {
                _token = value;
            }
        }

        private string _purchaseToken;

        [JsonProperty("purchaseToken")]
        public string PurchaseToken
        {
            get
            {
                return GetToken();
            }
            set
            {
                _purchaseToken = value;
            }
        }

        /// <summary>
        /// Token and PurchaseToken both read through here, preferring a non-empty token over
        /// purchaseToken, so JSON carrying only {"purchaseToken":"abc"} yields "abc" from both;
        /// empty strings count as absent and give null.
        /// </summary>
        public string GetToken()
        {
            if (!string.IsNullOrEmpty(_token))
                return _token;

            if (!string.IsNullOrEmpty(_purchaseToken))
                return _purchaseToken;

            return null;
        }

        /// <summary>
        /// Filled by GoogleBillingListener after parsing, copied from the purchase entry this
        /// object replaces.
        /// </summary>
        public string Signature { get; set; }
        public string Data { get; set; }
    }
}
