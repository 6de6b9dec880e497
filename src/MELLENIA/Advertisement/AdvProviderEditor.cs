/*
 * Implements the ad provider contract with log messages only, so ad flows can run without an ad
 * SDK.
 */
using UnityEngine;

namespace MELLENIA.Advertisement
{
	public class AdvProviderEditor : IAdvertisementProvider
	{

		public AdvProviderEditor () : base() {}

		public override void ClearData()
		{
			Debug.Log ("AD: CLEAR DATA");
		}

		public override void Init ()
		{
			Debug.Log ("AD: INIT");
		}

		/// <summary>
		/// Fires the reward event at once and reports success, so rewarded-video listeners run
		/// their grant logic immediately.
		/// </summary>
		public override bool ShowVideoAd()
		{
			Debug.Log ("AD: SHOW VIDEO AD");
            FireVideoRewardReceived();
            return true;
		}

        /// <summary>
        /// Returns false, so callers see the banner as not shown.
        /// </summary>
        public override bool ShowBanner ()
		{
			Debug.Log ("AD: SHOW BANNER");
			return false;
		}

        public override void HideBanner ()
		{
			Debug.Log ("AD: HIDE BANNER");
		}

		private void Subscribe()
		{
			Debug.Log ("AD: SUBSCRIBE");
		}

		private void Unubscribe()
		{
			Debug.Log ("AD: UNSUBSCRIBE");
		}

		/// <summary>
		/// Reports success without firing the interstitial shown or hidden events.
		/// </summary>
		public override bool ShowInterstitial()
		{
			Debug.Log ("AD: SHOW INTERSTITITAL");
            return true;
		}

		public override void HideInterstitial ()
		{
			Debug.Log ("AD: HIDE INTERSTITITAL");
		}

        public override void LoadInterstitial()
        {
            Debug.Log("AD: LOAD INTERSTITITAL");
        }

        public override void ShowOfferwall ()
		{
			Debug.Log ("AD: SHOW OFFERWALL");
		}
	}
}
