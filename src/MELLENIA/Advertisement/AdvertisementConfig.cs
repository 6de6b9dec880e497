/*
 * Serializable data holders for ad settings: unit ids per platform and per phone or tablet for
 * banners, interstitials and rewarded videos, offerwall keys, and a list of interstitial show
 * rules.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA.Advertisement
{
	[Serializable]
	public class AdvertisementConfig
	{
		public string androidPhoneBannerAd;
		public string androidPhoneInterstitialAd;
		public string androidPhoneRewardedVideoAd;

		public string androidTabletBannerAd;
		public string androidTabletInterstitialAd;
		public string androidTabletRewardedVideoAd;

		public string iosPhoneBannerAd;
		public string iosPhoneInterstitialAd;
		public string iosTabletBannerAd;
		public string iosTabletInterstitialAd;
		public string iosTabletRewardedVideoAd;
		public string iosphoneRewardedVideoAd;
		public string androidTrialpayAppKey;
		public string androidTrialpayOfferwallKey;
		public string iosTrialpayAppKey;
		public string iosTrialpayOfferwallKey;

        public List<InterstitialShowConfig> interstitialData;
	}

	/// <summary>
	/// One interstitial rule, tying a screen id and an event id to an event count; this class only
	/// stores the values.
	/// </summary>
	[Serializable]
    public class InterstitialShowConfig
    {
        public string screenId;
        public string eventId;
        public int eventCount;
    }
}
