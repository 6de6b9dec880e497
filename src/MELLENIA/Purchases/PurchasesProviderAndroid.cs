/*
 * Google Play billing provider. Init connects to the billing service; product details are then
 * queried in separate subscription and in-app groups, and BuyProduct launches the purchase flow.
 * Each completed purchase goes to the server for validation before success is reported. Returned
 * details update the shared VirtualGood objects and fill purchaseItems by shortCode. The bought
 * good is kept between BuyProduct and the validation callback, and a validated subscription sets
 * an in-memory end date that CheckActiveSubscriptions reports. Product ids containing subs are
 * treated as subscriptions throughout.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Facebook.MiniJSON;

using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using GoogleMobileServices.Billing; 
using MELLENIA.Analytics;

namespace MELLENIA.Purchases
{
	public class PurchasesProviderAndroid : IPurchaseProvider 
	{
		/// <summary>
		/// Static, so the last request survives until billing setup finishes and can be replayed
		/// then.
		/// </summary>
		static List<VirtualGood> _requestedGoods;

		VirtualGood _boughtGood;

		/// <summary>
		/// Purchase time of the latest completed purchase; the validation callback reads it to date
		/// a subscription.
		/// </summary>
		DateTime _boughtTime;

		DateTime subEndDate;

		GoogleBillingService _billingService;
		
		public override void Init()
		{
			_billingService = new GoogleBillingService();
			_billingService.BillingSetupFinished += BillingService_BillingSetupFinished;
			_billingService.BillingServiceDisconnected += BillingService_BillingServiceDisconnected;
			_billingService.PurchasesUpdated += BillingService_PurchasesUpdated;
			_billingService.ProductDetailsResponse += BillingService_ProductDetailsResponse;
			// The connection is asynchronous. Product queries made before it finishes are skipped
			// and replayed from BillingSetupFinished.
			_billingService.StartConnection ();
			
			purchaseItems = new Dictionary<string, VirtualGood>();
			DontDestroyOnLoad(this);	
		}
		
		private void BillingService_BillingSetupFinished (object sender, GoogleBillingResponseEventArgs<BillingResponse> e)
		{
			BillingResponse response = e.Response;
			// Any non-zero response code is treated as failure, and a failed setup leaves the
			// request list unqueried.
			if (response.ResponseCode != 0) 
			{
				Debug.LogErrorFormat("BillingSetupFinished: {0}", response.ResponseCode);
				return;
			}
			if (_requestedGoods!=null)
			{
				RequestProductsDetails(_requestedGoods);
			}
		}

		private void BillingService_BillingServiceDisconnected (object sender, EventArgs e)
		{
		}

		private void BillingService_PurchasesUpdated(object sender, GoogleBillingResponseEventArgs<PurchasesUpdatedResponse> e)
		{
			PurchasesUpdatedResponse response = e.Response;
			if (response.ResponseCode != 0)
			{
				Debug.LogErrorFormat("PurchasesUpdatedResponse: {0}", response.ResponseCode);
				// A failed purchase update reports the failure and forgets the pending good.
				DidFailPurchasingItem(response.ResponseCode);
				return;
			}
			List<GooglePurchase> purchases = response.Purchases;
			if (purchases!=null)
			{
				foreach (GooglePurchase purchase in purchases) 
				{
					// Each purchase in the update is sent to server validation separately.
					DidFinishPurchasingItem(purchase);
				}
			}
		}

		private void BillingService_ProductDetailsResponse (object sender, 
			GoogleBillingResponseEventArgs<ProductDetailsResponse> e)
		{
			ProductDetailsResponse response = e.Response;
			if (response.ResponseCode != 0)
			{
				Debug.LogErrorFormat("ProductDetailsResponse: {0}", response.ResponseCode);
				return;
			}
			List<ProductDetails> details = response.Items;
			if (details!=null)
			{
				foreach (ProductDetails product in details) 
				{
					DidUpdateDetailsForProduct(product);
				}
			}
		}
		
		void OnDestroy()
		{
			// Ends the connection only if it is open, then detaches the handlers and disposes the
			// service.
			if (_billingService.IsConnected()) 
			{
				_billingService.EndConnection ();
			}
			_billingService.BillingSetupFinished -= BillingService_BillingSetupFinished;
			_billingService.BillingServiceDisconnected -= BillingService_BillingServiceDisconnected;
			_billingService.PurchasesUpdated -= BillingService_PurchasesUpdated;
			_billingService.ProductDetailsResponse -= BillingService_ProductDetailsResponse;
			_billingService.Dispose();
			_billingService = null;
		}

		public void DidUpdateDetailsForProduct(GoogleMobileServices.Billing.ProductDetails details)
		{
			UnityEngine.Debug.Log("Android callback - did update details for product: " + details, this);
			UpdateProductDetails(details);
		}
		
		public void DidFinishPurchasingItem(GooglePurchase purchase)
		{
			UnityEngine.Debug.Log("Android callback - did finish purchasing item callback : " + purchase);
			// PurchaseTime counts milliseconds since the Unix epoch in UTC, e.g. 1500 becomes one
			// and a half seconds past the epoch.
			_boughtTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(purchase.PurchaseTime);
			string signature = purchase.Signature;
			string data = purchase.Data;
			Debug.Log ("sign = " + signature);
			Debug.Log ("data = " + data);
			// Signature and data go to the server, and OnGSValidatationCompleted decides the
			// outcome.
			ServerConnection.Instance.SendAndroidPurchaseValidation(signature, data,
                OnGSValidatationCompleted);
		}
		
		public void DidFailPurchasingItem(int responseCode)
		{
			UnityEngine.Debug.Log("Android callback - did fail purchasing item: " + responseCode);
			FireEvPurchaseFailed("purchase faled Due to error : " + responseCode);
			_boughtGood = null;
		}
		
		public override VirtualGood GetItemWithShortCode(string code)
		{
			if (purchaseItems.ContainsKey(code))
			{
				return purchaseItems[code];
			}
			return null;
		}
		
		public override void RequestProductsDetails(List<VirtualGood> products)
		{
			// Stored before the connection check, so BillingSetupFinished can replay the request.
			_requestedGoods = products;
			if (_billingService!=null) 
			{
				if (_billingService.IsConnected()) 
				{
					// Off Android nothing is queried, so no details arrive and purchaseItems stays
					// empty.
					if (UnityEngine.Application.platform == RuntimePlatform.Android)
					{
						if (products!=null) 
						{
							var dict = new Dictionary<string, List<string>>();
							foreach (var item in products)
							{
                                var productId = item.googlePlayProductId;
                                // Goods without a Google Play id are left out of the query.
                                if (string.IsNullOrEmpty(productId))
                                    continue;
                                // An id containing subs joins the subs group, otherwise the inapp
                                // group; e.g. ids a.subs.week and coins100 lead to two queries,
                                // one per type.
                                var skuType = productId.Contains("subs") ? "subs" : "inapp";
                                List<string> val = null;
                                if (!dict.TryGetValue(skuType, out val))
                                {
                                    val = new List<string>();
                                    dict.Add(skuType, val);
                                }
                                val.Add(productId);
							}

                            foreach (var item in dict)
							{
                                _billingService.QuerySkuDetails(item.Value.ToArray(), item.Key);
							}
						}
					}
				}
			}
		}
		
		public override void BuyProduct(VirtualGood product)
		{
			UnityEngine.Debug.Log("buy product: " + product.googlePlayProductId);
			_boughtGood = product;
			// Off Android the good is remembered but no flow starts, so no callback follows.
			if (UnityEngine.Application.platform == RuntimePlatform.Android)
			{
				_billingService.LaunchBillingFlow(product.googlePlayProductId, 
				                                 product.googlePlayProductId.Contains("subs")?"subs":"inapp");
			}
		}
		
		private void UpdateProductDetails(ProductDetails details)
		{
			VirtualGood product;
			// Matches by Google Play id against the last requested list; details for ids that were
			// not requested are ignored.
			product = _requestedGoods.Find(i => i.googlePlayProductId == details.ProductId);
			if (product != null)
			{
				product.price = details.Price;
				// Converts micros to a two-decimal string: 1990000 / 1000000 gives 1.99.
				product.priceValue = (details.PriceAmountMicros / 1000000.0f).ToString("0.00");
				product.priceCurrencyCode = details.PriceCurrencyCode;
				product.priceCurrencySymbol = details.PriceCurrencyCode;
				
				// The indexer overwrites earlier details for the same shortCode.
				purchaseItems[product.shortCode] = product;
				
				UnityEngine.Debug.Log("productIdentifier = "+ product.iosAppStoreProductId + ", " 
					+ product.price 
					+ ", " + product.priceValue
					+ ", " + product.priceCurrencyCode
					+ ", " + product.priceCurrencySymbol, this);
				
				FireEvUpdateProductDetails(product);
			}
		}

		private void OnGSValidatationCompleted(bool isSuccess, object loadedData)
		{
			// A successful validation of a subs good becomes a subscription event instead of a
			// purchase event.
			if (isSuccess && _boughtGood != null && _boughtGood.googlePlayProductId.Contains("subs"))
			{
				// A weekly subscription runs seven days from its purchase time.
				subEndDate = _boughtTime + TimeSpan.FromDays(7);
				FireEvSubscriptionSuccess(true, subEndDate);
			}
			else if (isSuccess)
			{
				FireEvPurchaseSuccessfull(_boughtGood);
			}
			else
			{
				FireEvPurchaseFailed("Purchase Valiadtion falied");
			}

			// Cleared on every outcome, so the next BuyProduct starts fresh.
			_boughtGood = null;
		}

		public override void RequestSubscriptionDetails ()
		{
		}

		/// <summary>
		/// Buys the good whose Google Play id is queried as a subscription ("subs"), through the same
		/// billing flow and server validation as other goods.
		/// </summary>
		public override void BuySubscription ()
		{
			// purchaseItems holds only goods whose details have arrived, so nothing is bought
			// before that; the first subs match wins.
			foreach (VirtualGood good in purchaseItems.Values)
			{
				if (good.googlePlayProductId.Contains("subs"))
				{
					BuyProduct(good);
					return;
				}
			}
		}

		/// <summary>
		/// Reports the subscription validated in this session while it still runs; justPurchased is
		/// false here.
		/// </summary>
		public override void CheckActiveSubscriptions ()
		{
			// subEndDate stays at DateTime's default minimum until a subscription validates, so
			// nothing fires before then.
			if (subEndDate > DateTime.UtcNow)
			{
				FireEvSubscriptionSuccess(false, subEndDate);
			}
		}
	}
}
