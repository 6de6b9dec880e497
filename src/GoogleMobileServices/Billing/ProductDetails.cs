using Newtonsoft.Json;

namespace GoogleMobileServices.Billing
{
    /// <summary>
    /// Plain data filled from JSON keys. The subscription and introductory fields are kept as
    /// strings, so IntroductoryPriceAmountMicros and IntroductoryPriceCycles must be parsed before
    /// any arithmetic.
    /// </summary>
    public class ProductDetails
    {
        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
        
        [JsonProperty("price")]
        public string Price { get; set; }

        /// <summary>
        /// This is the price times 1,000,000, so 3990000 means 3.99. Price holds the formatted text
        /// of the same amount.
        /// </summary>
        [JsonProperty("price_amount_micros")]
        public long PriceAmountMicros { get; set; }

        /// <summary>
        /// Names the currency that PriceAmountMicros counts in millionths.
        /// </summary>
        [JsonProperty("price_currency_code")]
        public string PriceCurrencyCode { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The billing period of the subscription, specified in ISO 8601 format.
        /// </summary>
        [JsonProperty("subscriptionPeriod")]
        public string SubscriptionPeriod { get; set; }

        /// <summary>
        /// The free trial period of the subscription, specified in ISO 8601 format.
        /// </summary>
        [JsonProperty("freeTrialPeriod")]
        public string FreeTrialPeriod { get; set; }

        /// <summary>
        /// Formatted introductory price of a subscription, including its currency sign, such as €3.99. 
        /// </summary>
        [JsonProperty("introductoryPrice")]
        public string IntroductoryPrice { get; set; }

        /// <summary>
        /// Introductory price in micro-units, where 1,000,000 micro-units equal one unit of the currency. 
        /// </summary>
        [JsonProperty("introductoryPriceAmountMicros")]
        public string IntroductoryPriceAmountMicros { get; set; }

        /// <summary>
        /// Billing period for which the introductory price applies, specified in ISO 8601 format.
        /// </summary>
        [JsonProperty("introductoryPricePeriod")]
        public string IntroductoryPricePeriod { get; set; }

        /// <summary>
        /// The number of subscription billing periods for which the user will be given the introductory price, such as 3.
        /// </summary>
        [JsonProperty("introductoryPriceCycles")]
        public string IntroductoryPriceCycles { get; set; }
    }
}
