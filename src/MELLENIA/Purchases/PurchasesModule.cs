/*
 * Entry point for in-app purchases. Setup builds a provider component, wires its events and asks
 * it for product details. Game code then calls StartPurchase, BuySubscription and
 * CheckSubscriptions and listens to this class's events. Setup must run first, because the
 * provider and the goods list stay null until it does. The goods list is filled only from provider
 * detail callbacks, so a good can be bought here only after the store has returned its details. A
 * successful purchase credits currency1Cost coins, records analytics, raises EvPurchaseSuccessfull
 * and refreshes the Top view, and subscription results update the player profile's expiry.
 */
using System;
using MELLENIA.Utils;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;
using MELLENIA.BackendConnection;
using MELLENIA.Analytics;
using MELLENIA.PlayerProfile;
using MELLENIA.GUI;

namespace MELLENIA.Purchases
{
	public class PurchasesModule : Singleton<PurchasesModule>
	{
		const string weeklySubCode = "weeklySubscription";

		public List<VirtualGood> PurchasesData
		{
			get{ return _purchsesData;}
		}

		public string WeeklySubscriptionPrice
		{
			get{ 
				var sub = _purchsesData.Find(x=>x.shortCode == weeklySubCode);
				return sub.price;
			}
		}

		public event Action EvProductDetailsUpdated;
		public event Action<VirtualGood> EvPurchaseStarted;
		public event Action<string> EvPurchaseSuccessfull;
		public event Action<string> EvPurchaseFailed;
		public event Action<string> EvSubscriptionSuccessful;

		IPurchaseProvider _currentProvider;

		List<VirtualGood> _requestedProductIds;

		List<VirtualGood> _purchsesData;
		
		public void Setup(List<VirtualGood> purchases)
		{
			// Tears down any previous provider, so repeated Setup calls leave a single provider
			// and no duplicate handlers.
			if (_currentProvider!=null)
			{
				UnityEngine.Object.Destroy(_currentProvider.gameObject);
				_currentProvider.EvPurchaseFailed-=OnFailPurchasingItem;
				_currentProvider.EvPurchaseSuccessfull-=OnFinishPurchasingItem;
				_currentProvider.EvUpdateProductDetails-=OnUpdateProductDetails;
				_currentProvider.EvSubscriptionSuccess-=OnSubscriptionSuccess;
				_currentProvider=null;
			}
            GameObject obj = new GameObject();
			// The Android provider is attached on every platform; it only talks to the billing
			// service when running on Android.
			_currentProvider = obj.AddComponent<PurchasesProviderAndroid>();
            obj.name = "PurchasesManager";
			// Handlers are attached before Init, so callbacks raised during Init reach this class.
			_currentProvider.EvPurchaseFailed+=OnFailPurchasingItem;
			_currentProvider.EvPurchaseSuccessfull+=OnFinishPurchasingItem;
			_currentProvider.EvUpdateProductDetails+=OnUpdateProductDetails;
			_currentProvider.EvSubscriptionSuccess+=OnSubscriptionSuccess;
			
			// Created before Init because detail callbacks can arrive during Init and append to
			// this list.
			_purchsesData = new List<VirtualGood>();
			
			_currentProvider.Init();
			SetPurchaseList(purchases);
		}

		public void StartPurchase(string shortCode)
		{
			// Codes that are unknown or whose details have not arrived yet return silently and
			// raise no event.
			VirtualGood good = _purchsesData.Find(i => i.shortCode==(shortCode));
			if (good==null) 
			{
				return;
			}
			
			_currentProvider.BuyProduct(good);
			if (EvPurchaseStarted != null)
			{
				// EvPurchaseStarted fires right after the provider call, not when the purchase
				// completes.
				EvPurchaseStarted(good);
			}
		}
		
		private void SetPurchaseList(List<VirtualGood> purchases)
		{
			_requestedProductIds = purchases;

			_currentProvider.RequestProductsDetails(purchases);

			// Details are requested first, then subscription details, then active subscriptions
			// are checked; that check can raise OnSubscriptionSuccess with justPurchased false.
			_currentProvider.RequestSubscriptionDetails();
			_currentProvider.CheckActiveSubscriptions();
		}

		private void OnFailPurchasingItem(string obj)
		{
			if (EvPurchaseFailed != null)
			{
				EvPurchaseFailed(obj);
			}
		}
		
		private void OnFinishPurchasingItem(VirtualGood good)
		{
			// The coins credited come from the good's currency1Cost, tagged with the store source.
			PlayerProfile.PlayerProfile.Instance.AdjustCoins(good.currency1Cost, "store");
			AnalyticsManager.Instance.TrackTransaction(good);

			if (EvPurchaseSuccessfull != null)
			{
				EvPurchaseSuccessfull(good.shortCode);
			}
			GUISystem.Instance.UpdateView("Top");

		}

		private void OnSubscriptionSuccess(bool justPurchased, DateTime expiryDate)
		{
			// Subscription results are ignored until the weekly subscription good's details have
			// arrived.
			var subs = _purchsesData.Find(x=>x.shortCode==weeklySubCode);
			if (subs==null) 
			{
				return;
			}
			// Analytics and the public event run only for a fresh purchase; a rechecked
			// subscription just updates the profile expiry.
			if (justPurchased)
			{
				AnalyticsManager.Instance.TrackTransaction(subs);
				if (EvSubscriptionSuccessful != null)
				{
					EvSubscriptionSuccessful(subs.shortCode);
				}
			}
			PlayerProfile.PlayerProfile.Instance.SetSubscriptionState(expiryDate);
		}
		
		private void OnUpdateProductDetails(VirtualGood obj)
		{
			// Removes any entry with the same shortCode, so repeated detail updates keep one entry
			// per code.
			if (_purchsesData.Exists((i)=>i.shortCode == obj.shortCode))
			{
				_purchsesData.RemoveAll ((item) => item.shortCode == obj.shortCode);
			}

			_purchsesData.Add(obj);
			
			if (EvProductDetailsUpdated != null)
			{
				EvProductDetailsUpdated();
			}
		}

		public void CheckSubscriptions()
		{
			var subs = _purchsesData.Find(i => i.shortCode==weeklySubCode);
			if (subs==null) 
			{
				return;
			}
			_currentProvider.CheckActiveSubscriptions();
		}

		public void BuySubscription()
		{
			var subs = _purchsesData.Find(i => i.shortCode==weeklySubCode);
			if (subs==null) 
			{
				return;
			}
			_currentProvider.BuySubscription();
		}
	}
}
