/*
 * Store provider that does all its work locally. Products get zero prices, purchases succeed after
 * one second, and a bought subscription lasts one minute. Requested goods are kept in a static
 * list, so a new instance replays the request in Init.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Facebook.MiniJSON;

using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;

namespace MELLENIA.Purchases
{
	public class PurchaseProviderEditor :  IPurchaseProvider
	{
		/// <summary>
		/// Static, so the last requested list outlives this component and the next Init replays it.
		/// </summary>
		static List<VirtualGood> _requestedGoods;
		
		VirtualGood purchasedGood;

		DateTime subEndDate;

		public override void Init()
		{
			purchaseItems = new Dictionary<string, VirtualGood>();
			if (_requestedGoods!=null)
			{
				RequestProductsDetails(_requestedGoods);
			}
			DontDestroyOnLoad(this);	
		}
		
		public override VirtualGood GetItemWithShortCode(string code)
		{
			if (purchaseItems.ContainsKey(code))
			{
				return purchaseItems[code];
			}
			return null;
		}

		public override void RequestProductsDetails(List<VirtualGood> productIds)
		{
			_requestedGoods = productIds;
			foreach (VirtualGood item in productIds) 
			{
				UpdateProductDetails(item.shortCode);
			}
		}
		
		public override void BuyProduct(VirtualGood good)
		{
			Debug.Log("BuyProduct : " + good);
			purchasedGood = good;
			// Invoke looks the method up by its name string, so renaming EndPurchase silently
			// stops purchases from completing.
			Invoke("EndPurchase",1f);
		}

		public override void CheckActiveSubscriptions ()
		{
			if (subEndDate > DateTime.UtcNow )
			{
				FireEvSubscriptionSuccess(false, subEndDate);
			}
		}

		void EndPurchase()
		{
			FireEvPurchaseSuccessfull(purchasedGood);
			purchasedGood = null;
		}
		
		private void UpdateProductDetails(string prodId)
		{
			VirtualGood product;
			product = _requestedGoods.Find(i => i.shortCode==(prodId));
			if (product!=null)
			{
				// Prices are written onto the VirtualGood objects from the requested list itself,
				// so the caller's objects now show free, 0, USD and $.
				product.price = "free";
				product.priceValue = "0";
				product.priceCurrencyCode = "USD";
				product.priceCurrencySymbol = "$";

				UnityEngine.Debug.Log("productIdentifier = "+ product.shortCode + ", " 
					+ product.price 
					+ ", " + product.priceValue
					+ ", " + product.priceCurrencyCode
					+ ", " + product.priceCurrencySymbol, this);

				FireEvUpdateProductDetails(product);
			}
		}

		public override void RequestSubscriptionDetails ()
		{
		}
		public override void BuySubscription ()
		{
			// One-minute subscription; CheckActiveSubscriptions reports it only until that minute
			// has passed.
			subEndDate = DateTime.UtcNow + TimeSpan.FromMinutes(1);
			FireEvSubscriptionSuccess(true, subEndDate);
		}
	}
}
