/*
 * Daily login reward screen. The claim button stores the coin value the view reports and asks the
 * DailyBonusesModule singleton for the reward. The double button plays a rewarded video, and its
 * callback adds the same amount again. An optional bundle id passed on show changes where the
 * continue button leads. With an id it goes to the PackStats view for that bundle and clears the
 * back stack; without one it uses the base back behaviour.
 */
using MELLENIA.Advertisement;
using MELLENIA.Analytics;
using MELLENIA.Callbacks;
using MELLENIA.DailyBonuses;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using System.Collections.Generic;
using UnityEngine;

public class DailyLoginController : GuiBaseController
{
    /// <summary>
    /// Set by the claim handler and read by the video callback; before any claim it holds its
    /// default of 0.
    /// </summary>
    private int todaysCoinReward;
    private string postTutorialBundleID;

    public DailyLoginController()
    {

    }

    public override void OnInit()
    {


    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(null);
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // A missing key or a non-string value leaves the field null, which sends continue through
        // the base back behaviour.
        if (param != null && param.ContainsKey("bundleId"))
        {
            postTutorialBundleID = param["bundleId"] as string;
        }
        else
        {
            postTutorialBundleID = null;
        }
        UpdateGui(null);
    }

    public override void OnGuiHidden()
    {


    }

    public override void SubscribeAppEvents()
    {

    }

    public override void UnsubscribeAppEvents()
    {


    }

    public override void SubscribeViewEvents()
    {
        (_view as DailyLoginView).EvClaimButtonPressed += OnClaimButtonPressed;
        (_view as DailyLoginView).EvDoubleCoinsPressed += OnDoubleCoinsPressed;
        (_view as DailyLoginView).EvContinueButtonPressed += OnBackPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as DailyLoginView).EvClaimButtonPressed -= OnClaimButtonPressed;
        (_view as DailyLoginView).EvDoubleCoinsPressed -= OnDoubleCoinsPressed;
        (_view as DailyLoginView).EvContinueButtonPressed -= OnBackPressed;
    }

    private void OnClaimButtonPressed(int coinVal)
    {
        todaysCoinReward = coinVal;
        Singleton<DailyBonusesModule>.Instance.GetReward();
        UpdateGui(null);
    }

    private void OnDoubleCoinsPressed()
    {
        Debug.Log("Daily Reward - x2 Button Pressed");
        Singleton<AdvertisementModule>.Instance.ShowVideo(VideoWatchedCallback);
    }

    private void VideoWatchedCallback()
    {
        Debug.Log("Daily Reward - videoWatchedCallback");
		// Adds the claimed amount once more: a claim of 50 adds 50 here, and the animation below
		// shows the doubled total of 100.
		PlayerProfile.Instance.AdjustCoins( todaysCoinReward, "DailyBonusDoubledReward");
        AnalyticsManager.Instance.TrackEvent(EventsList.watch_videoForCoins, null);

        (_view as DailyLoginView).PlayDoubleCoinAnim(todaysCoinReward * 2);
    }

    public override void OnBackPressed()
    {
        if (!string.IsNullOrEmpty(postTutorialBundleID))
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("bundleId", postTutorialBundleID);
            GUISystem.Instance.NavigateAnim(ViewsList.PackStats, param, clearBackStack: true);
            // Cleared so that a later back press on this controller falls through to the base
            // behaviour.
            postTutorialBundleID = null;
        }
        else
        {
            base.OnBackPressed();
        }
    }
}
