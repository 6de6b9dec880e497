/*
 * Adapts the IronSource SDK to the advertisement provider base class. Init starts the SDK with the
 * app key and subscribes private handlers to its interstitial and rewarded video events. Those
 * handlers keep two availability flags and forward SDK events through the base class Fire methods.
 * The show methods check the flags, call the SDK only when an ad is ready, and report whether they
 * did. An interstitial must be loaded with LoadInterstitial and reported ready before
 * ShowInterstitial succeeds; after it closes the flag drops, so another load is needed. Banner,
 * offerwall and data clearing calls do nothing here.
 */
using UnityEngine;

public class AdProviderIronsource : MELLENIA.Advertisement.IAdvertisementProvider
{
    private const string IronsourceAppKey = "YOUR_IRONSOURCE_APP_KEY";

    /// <summary>
    /// Set true only by the ready event and reset to false on load failure, show failure and close;
    /// opening or a successful show leaves it true until the ad closes.
    /// </summary>
    private bool interstitialsAvailable;
    /// <summary>
    /// Mirrors the SDK availability event; this class has no load call for videos, so this flag is
    /// the only gate for ShowVideoAd.
    /// </summary>
    private bool rewardedVideosAvailable;

    private void OnApplicationPause(bool pause)
    {
        IronSource.Agent.onApplicationPause(pause);
    }

    public override void Init()
    {
        // Handlers are added with +=, so every extra call to Init adds another copy, and each SDK
        // event then runs its handler once per call.
        IronSource.Agent.init(IronsourceAppKey);
        // Add interstitial delegates
        IronSourceEvents.onInterstitialAdReadyEvent += OnInterstitialAdReady;
        IronSourceEvents.onInterstitialAdLoadFailedEvent += OnInterstitialAdLoadFailed;
        IronSourceEvents.onInterstitialAdShowSucceededEvent += OnInterstitialAdShowSucceeded;
        IronSourceEvents.onInterstitialAdShowFailedEvent += OnInterstitialAdShowFailed;
        IronSourceEvents.onInterstitialAdClickedEvent += OnInterstitialAdClicked;
        IronSourceEvents.onInterstitialAdOpenedEvent += OnInterstitialAdOpened;
        IronSourceEvents.onInterstitialAdClosedEvent += OnInterstitialAdClosed;
        // Add rewarded video delegates
        IronSourceEvents.onRewardedVideoAdOpenedEvent += OnRewardedVideoAdOpened;
        IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoAdClosed;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnRewardedVideoAdAvailabilityChanged;
        IronSourceEvents.onRewardedVideoAdStartedEvent += OnRewardedVideoAdStarted;
        IronSourceEvents.onRewardedVideoAdEndedEvent += OnRewardedVideoAdEnded;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoAdRewarded;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnRewardedVideoAdShowFailed;
    }

    public override void ClearData()
    {

    }

    #region Interstitials

    /// <summary>
    /// Returns false without touching the SDK when no ready event has arrived since the last load,
    /// failure or close. True only means the show request was sent; a later show failure arrives
    /// through OnInterstitialAdShowFailed.
    /// </summary>
    public override bool ShowInterstitial()
    {
        if (interstitialsAvailable)
        {
            IronSource.Agent.showInterstitial();
            return true;
        }

        return false;
    }

    public override void LoadInterstitial()
    {
        IronSource.Agent.loadInterstitial();
    }

    public override void HideInterstitial()
    {

    }

    private void OnInterstitialAdReady()
    {
        Debug.Log("Ironsource Log - Interstitial ad ready");
        interstitialsAvailable = true;
    }

    private void OnInterstitialAdLoadFailed(IronSourceError error)
    {
        Debug.LogError("Ironsource Log - Interstitial ad failed to load");
        Debug.LogErrorFormat("Code: '{0}', Description: '{1}'", error.getErrorCode(), error.getDescription());
        interstitialsAvailable = false;
    }

    private void OnInterstitialAdShowSucceeded()
    {
        Debug.Log("Ironsource Log - Interstitial ad show succeeded");
    }

    private void OnInterstitialAdShowFailed(IronSourceError error)
    {
        Debug.LogError("Ironsource Log - Interstitial ad failed to show");
        Debug.LogErrorFormat("Code: '{0}', Description: '{1}'", error.getErrorCode(), error.getDescription());
        interstitialsAvailable = false;

        FireInterstitialAdShowFailed();
    }

    private void OnInterstitialAdClicked()
    {
        Debug.Log("Ironsource Log - Interstitial ad clicked on by user");
    }

    private void OnInterstitialAdOpened()
    {
        Debug.Log("Ironsource Log - Interstitial ad has opened");

        FireInterstitialIsShown();
    }

    /// <summary>
    /// The flag is cleared before the hidden notification, so listeners reacting to it see no ad
    /// available and must call LoadInterstitial again.
    /// </summary>
    private void OnInterstitialAdClosed()
    {
        Debug.Log("Ironsource Log - Interstitial ad closed by user");
        interstitialsAvailable = false;

        FireInterstitialIsHidden();
    }

    #endregion

    #region Banners

    public override bool ShowBanner()
    {
        // This provider does not show banners, so callers always get false.
        return false;
    }

    public override void HideBanner()
    {

    }

    #endregion

    #region Offerwall

    public override void ShowOfferwall()
    {

    }

    #endregion

    #region Video

    public override bool ShowVideoAd()
    {
        if (rewardedVideosAvailable)
        {
            IronSource.Agent.showRewardedVideo();
            return true;
        }
        return false;
    }

    private void OnRewardedVideoAdOpened()
    {
        Debug.Log("Ironsource Log - Rewarded Video Ad opened");

        FireVideoOpened();
    }

    private void OnRewardedVideoAdClosed()
    {
        Debug.Log("Ironsource Log - Rewarded Video Ad closed");

        FireVideoClosed();
    }

    private void OnRewardedVideoAdAvailabilityChanged(bool available)
    {
        Debug.LogFormat("Ironsource Log - Rewarded Video Ad availability changed: {0}", available ? "AVAILABLE" : "UNAVAILABLE");

        rewardedVideosAvailable = available;
    }

    private void OnRewardedVideoAdStarted()
    {
        Debug.Log("Ironsource Log - Rewarded Video Ad started");

        FireVideoStarted();
    }

    private void OnRewardedVideoAdEnded()
    {
        Debug.Log("Ironsource Log - Rewarded Video Ad ended");

        FireVideoEnded();
    }

    /// <summary>
    /// Only this event triggers the reward notification; opening, starting or ending a video does
    /// not grant anything by itself.
    /// </summary>
    private void OnRewardedVideoAdRewarded(IronSourcePlacement placement)
    {
        Debug.Log("Ironsource Log - Rewarded video completed, reward given");
        Debug.LogFormat("Reward name: '{0}', Value: '{1}'", placement.getRewardName(), placement.getRewardAmount());

        FireVideoRewardReceived();
    }

    private void OnRewardedVideoAdShowFailed(IronSourceError error)
    {
        Debug.LogError("Ironsource Error - Rewarded video ad failed to show");
        Debug.LogErrorFormat("Code: '{0}', Description: '{1}'", error.getErrorCode(), error.getDescription());

        FireVideoFailedToShow();
    }

    #endregion
}
