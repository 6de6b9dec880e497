/*
 * Abstract MonoBehaviour base for store back ends. Subclasses implement init, product lookup,
 * detail requests, buying and subscription checks, and report outcomes through four events. They
 * raise those events only through the protected Fire helpers, which skip the call when nobody is
 * subscribed. Each subclass must create the shared purchaseItems map in its Init, and small
 * MiniJSON helpers are available for parsing store payloads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.MiniJSON;
using MELLENIA.Analytics;

namespace MELLENIA.Purchases
{
	public abstract class  IPurchaseProvider : MonoBehaviour
	{
		public event Action<VirtualGood> EvUpdateProductDetails;
		public event Action<VirtualGood> EvPurchaseSuccessfull;
		public event Action<string> EvPurchaseFailed;
		public event Action<bool, DateTime> EvSubscriptionSuccess;

		/// <summary>
		/// Null until a subclass's Init assigns it. The Android subclass keys it by shortCode.
		/// </summary>
		protected Dictionary<string, VirtualGood> purchaseItems;

		public abstract void Init();

		public abstract VirtualGood GetItemWithShortCode(string code);

		public abstract void RequestProductsDetails(List<VirtualGood> products);

		public abstract void RequestSubscriptionDetails();

		public abstract void BuyProduct(VirtualGood product);

		public abstract void BuySubscription();
		
		public abstract void CheckActiveSubscriptions();

		protected void FireEvUpdateProductDetails(VirtualGood item)
		{
			if (EvUpdateProductDetails != null)
			{
				EvUpdateProductDetails(item);
			}
		}

		protected void FireEvPurchaseSuccessfull(VirtualGood good)
		{
			if (EvPurchaseSuccessfull != null)
			{
				EvPurchaseSuccessfull(good);
				// Transaction analytics sits inside the subscriber check, so it is recorded only
				// when a success handler is attached.
				AnalyticsManager.Instance.TrackEvent(EventsList.transaction, null);
			}
		}

		protected void FireEvPurchaseFailed(string response)
		{
			if (EvPurchaseFailed != null)
			{
				EvPurchaseFailed(response);
			}
		}

		protected void FireEvSubscriptionSuccess(bool justPurchased, DateTime expiryDate)
		{
			if (EvSubscriptionSuccess != null)
			{
				EvSubscriptionSuccess(justPurchased, expiryDate);
			}
		}

		protected string JsonFromObject<T>(T someObject)
		{
			return Json.Serialize( someObject );
		}

		protected List<object> ArrayFromJson(string jsonString)
		{
			// The direct cast throws InvalidCastException when the JSON is not an array, whereas
			// DictionaryFromJson yields null for non-objects.
			return (List<object>) Json.Deserialize( jsonString );
		}

		protected Dictionary<string, object> DictionaryFromJson(string jsonString)
		{
			return Json.Deserialize( jsonString ) as Dictionary<string, object>;
		}
	}
}
