/*
 * Abstract MonoBehaviour base for ad providers. Subclasses implement the ad operations, and ad
 * outcomes reach listeners through the events declared here. C# lets only the declaring class
 * invoke an event, so each Fire method exists to let subclasses and other code raise one. Every
 * Fire method checks for subscribers first, so raising an event nobody listens to does nothing.
 */
using UnityEngine;

namespace MELLENIA.Advertisement
{
	public abstract class IAdvertisementProvider : MonoBehaviour
	{
		/// <summary>
		/// Video lifecycle events; the editor provider raises EvVideoRewardReceived as soon as a
		/// video is requested.
		/// </summary>
		public event System.Action EvVideoOpened;
		public event System.Action EvVideoClosed;
		public event System.Action EvVideoStarted;
		public event System.Action EvVideoEnded;
		public event System.Action EvVideoRewardReceived;
		public event System.Action EvVideoFailedToShow;

		public event System.Action EvBannerIsShown;
		public event System.Action EvBannerIsHidden;

		public event System.Action EvInterstitialIsShown;
		public event System.Action EvInterstitialIsHidden;
        public event System.Action EvInterstitialAdShowFailed;

		public void FireVideoOpened(){
			// Invokes every subscribed handler in turn; a handler that throws stops the handlers
			// after it.
			if (EvVideoOpened != null) {
				EvVideoOpened ();
			}
		}

		public void FireVideoClosed(){
			if (EvVideoClosed != null) {
				EvVideoClosed ();
			}
		}

		public void FireVideoStarted(){
			if (EvVideoStarted != null) {
				EvVideoStarted ();
			}
		}

		public void FireVideoEnded(){
			if (EvVideoEnded != null) {
				EvVideoEnded ();
			}
		}

		public void FireVideoRewardReceived(){
			if (EvVideoRewardReceived != null) {
				EvVideoRewardReceived ();
			}
		}

		public void FireVideoFailedToShow(){
			if (EvVideoFailedToShow != null) {
				EvVideoFailedToShow ();
			}
		}
		public void FireBannerIsShown(){
			if (EvBannerIsShown != null){
				EvBannerIsShown();
			}
		}

        public void FireInterstitialIsShown()
        {
            if (EvInterstitialIsShown != null)
            {
                EvInterstitialIsShown();
            }
        }

        public void FireBannerIsHidden()
        {
            if (EvBannerIsHidden != null)
            {
                EvBannerIsHidden();
            }
        }

        public void FireInterstitialIsHidden()
        {
            if (EvInterstitialIsHidden != null)
            {
                EvInterstitialIsHidden();
            }
        }

        public void FireInterstitialAdShowFailed()
        {
            if(EvInterstitialAdShowFailed != null)
            {
                EvInterstitialAdShowFailed();
            }
        }

        /// <summary>
        /// Each show method returns a bool the subclass chooses; the editor provider returns true
        /// for video and interstitial and false for banner.
        /// </summary>
        public abstract void Init();

		public abstract void ClearData();

		public abstract bool ShowVideoAd();
        public abstract bool ShowBanner();
        public abstract void HideBanner();

        public abstract bool ShowInterstitial();
		public abstract void HideInterstitial();
        public abstract void LoadInterstitial();

        public abstract void ShowOfferwall();


	}
}
