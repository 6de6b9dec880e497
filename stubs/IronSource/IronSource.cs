// Stands in for the IronSource ads SDK (IronSource, IronSourceEvents, IronSourceError, IronSourcePlacement) as
// AdProviderIronsource calls it: an ad is always available. init reports rewarded video available, loadInterstitial
// reports the interstitial ready; showing one opens it on the next frame and closes it some frames later, and a
// rewarded video reports its reward (placement "DefaultRewardedVideo", 1 "Virtual Item") before it closes.
using System;
using StandIns;
using UnityEngine;

public class IronSource
{
    const int ShowFrames = 30;
    static readonly IronSource _agent = new IronSource();

    public static IronSource Agent => _agent;

    public void init(string appKey)
    {
        Debug.Log("[IronSource stand-in] init " + appKey);
        // Availability is reported as true one frame after init, whatever the app key, whereas the
        // real SDK reports it only once a video has loaded and can report false.
        ServicePump.Later(1, () => IronSourceEvents.Raise(IronSourceEvents.RewardedVideoAvailabilityChanged, true));
    }

    /// <summary>
    /// This body is empty, so the call does nothing here; the real SDK uses it to learn when the
    /// app pauses and resumes.
    /// </summary>
    public void onApplicationPause(bool isPaused) { }

    /// <summary>
    /// The ready event always follows on the next frame and the load-failed event is never raised
    /// here, unlike the real SDK, which raises it when no ad can be loaded.
    /// </summary>
    public void loadInterstitial() => ServicePump.Later(1, () => IronSourceEvents.Raise(IronSourceEvents.InterstitialAdReady));

    public void showInterstitial()
    {
        Debug.Log("[IronSource stand-in] showing an interstitial");
        ServicePump.Later(1, () =>
        {
            IronSourceEvents.Raise(IronSourceEvents.InterstitialAdOpened);
            IronSourceEvents.Raise(IronSourceEvents.InterstitialAdShowSucceeded);
        });
        ServicePump.Later(ShowFrames, () => IronSourceEvents.Raise(IronSourceEvents.InterstitialAdClosed));
    }

    public void showRewardedVideo()
    {
        Debug.Log("[IronSource stand-in] showing a rewarded video");
        ServicePump.Later(1, () =>
        {
            IronSourceEvents.Raise(IronSourceEvents.RewardedVideoAdOpened);
            IronSourceEvents.Raise(IronSourceEvents.RewardedVideoAdStarted);
        });
        ServicePump.Later(ShowFrames, () =>
        {
            IronSourceEvents.Raise(IronSourceEvents.RewardedVideoAdEnded);
            IronSourceEvents.Raise(IronSourceEvents.RewardedVideoAdRewarded, new IronSourcePlacement("DefaultRewardedVideo", "Virtual Item", 1));
            IronSourceEvents.Raise(IronSourceEvents.RewardedVideoAdClosed);
        });
    }
}

public static class IronSourceEvents
{
    internal static Action InterstitialAdReady, InterstitialAdShowSucceeded, InterstitialAdClicked, InterstitialAdOpened, InterstitialAdClosed;
    internal static Action<IronSourceError> InterstitialAdLoadFailed, InterstitialAdShowFailed, RewardedVideoAdShowFailed;
    internal static Action RewardedVideoAdOpened, RewardedVideoAdClosed, RewardedVideoAdStarted, RewardedVideoAdEnded;
    internal static Action<bool> RewardedVideoAvailabilityChanged;
    internal static Action<IronSourcePlacement> RewardedVideoAdRewarded;

    internal static void Raise(Action handler) => handler?.Invoke();
    internal static void Raise<T>(Action<T> handler, T arg) => handler?.Invoke(arg);

    public static event Action onInterstitialAdReadyEvent { add => InterstitialAdReady += value; remove => InterstitialAdReady -= value; }
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent { add => InterstitialAdLoadFailed += value; remove => InterstitialAdLoadFailed -= value; }
    public static event Action onInterstitialAdShowSucceededEvent { add => InterstitialAdShowSucceeded += value; remove => InterstitialAdShowSucceeded -= value; }
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent { add => InterstitialAdShowFailed += value; remove => InterstitialAdShowFailed -= value; }
    public static event Action onInterstitialAdClickedEvent { add => InterstitialAdClicked += value; remove => InterstitialAdClicked -= value; }
    public static event Action onInterstitialAdOpenedEvent { add => InterstitialAdOpened += value; remove => InterstitialAdOpened -= value; }
    public static event Action onInterstitialAdClosedEvent { add => InterstitialAdClosed += value; remove => InterstitialAdClosed -= value; }
    public static event Action onRewardedVideoAdOpenedEvent { add => RewardedVideoAdOpened += value; remove => RewardedVideoAdOpened -= value; }
    public static event Action onRewardedVideoAdClosedEvent { add => RewardedVideoAdClosed += value; remove => RewardedVideoAdClosed -= value; }
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent { add => RewardedVideoAvailabilityChanged += value; remove => RewardedVideoAvailabilityChanged -= value; }
    public static event Action onRewardedVideoAdStartedEvent { add => RewardedVideoAdStarted += value; remove => RewardedVideoAdStarted -= value; }
    public static event Action onRewardedVideoAdEndedEvent { add => RewardedVideoAdEnded += value; remove => RewardedVideoAdEnded -= value; }
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent { add => RewardedVideoAdRewarded += value; remove => RewardedVideoAdRewarded -= value; }
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent { add => RewardedVideoAdShowFailed += value; remove => RewardedVideoAdShowFailed -= value; }
}

public class IronSourceError
{
    readonly int _code;
    readonly string _description;

    public IronSourceError(int errorCode, string errorDescription) { _code = errorCode; _description = errorDescription; }
    public int getErrorCode() => _code;
    public string getDescription() => _description;
}

public class IronSourcePlacement
{
    readonly string _placementName, _rewardName;
    readonly int _rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        _placementName = placementName; _rewardName = rewardName; _rewardAmount = rewardAmount;
    }
    public string getRewardName() => _rewardName;
    public int getRewardAmount() => _rewardAmount;
}
