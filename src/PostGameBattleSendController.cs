/*
 * Shows the post-battle screen and then hands off to the battle results screen. OnGuiShown keeps
 * the results and player panel data only when both keys are present, and passes the same
 * dictionary to the view. When the view reports that its animation ended, both stored objects are
 * forwarded to BattleResults. The coin button plays a rewarded video, and its callback credits
 * coins and replays the coin animation.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using MELLENIA.GUI;
using MELLENIA.Utils;
using MELLENIA.Callbacks;
using MELLENIA.Analytics;
using MELLENIA.Advertisement;


public class PostGameBattleSendController : GuiBaseController
{   private GameplayResultsContainerData resultsData;
    /// <summary>
    /// Player panel data for the battle; it is never read here and is only passed on to
    /// BattleResults in OnAnimEnded.
    /// </summary>
    private GameplayPlayersPanelData currentPlayerData;

    public PostGameBattleSendController() : base() { }

    public override void OnInit()
    { }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {   if (param != null && param.ContainsKey("resultsData") && param.ContainsKey("playerData"))
        {   currentPlayerData = param["playerData"] as GameplayPlayersPanelData;
            resultsData = param["resultsData"] as GameplayResultsContainerData;
            UpdateGui(param);
        }
    }

    public override void OnGuiHidden()
    { }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {   if (param != null && param.ContainsKey("resultsData"))
        {   _view.UpdateGui(param);
        }
    }

    public override void SubscribeViewEvents()
    {   
        (_view as PostGameBattleSendView).EvAnimationEnded += OnAnimEnded;
        (_view as PostGameBattleSendView).EvDoubleCoinsPressed += OnDoubleCoinsPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as PostGameBattleSendView).EvAnimationEnded -= OnAnimEnded;
        (_view as PostGameBattleSendView).EvDoubleCoinsPressed -= OnDoubleCoinsPressed;
    }

    public override void SubscribeAppEvents()
    { }

    public override void UnsubscribeAppEvents()
    { }

    private void OnAnimEnded()
    {   
        GUISystem.Instance.Navigate("BattleResults", new Dictionary<string, object>()
        {
            { "resultsData", resultsData },
            { "playerData", currentPlayerData }
        }, true, true);


    }

    private void OnDoubleCoinsPressed()
    {
        Debug.Log("PostGame - x3 Button Pressed");

        // Coins are granted only inside VideoWatchedCallback, so nothing is credited unless the
        // advertisement module invokes that callback.
        Singleton<AdvertisementModule>.Instance.ShowVideo(new SimpleCallback(VideoWatchedCallback));
    }

    private void VideoWatchedCallback()
    {
        Debug.Log("PostGame - videoWatchedCallback");

        // Credits twice the result coins but animates three times that amount: with Coins = 40, 80
        // is added and the view counts to 120.
        MELLENIA.PlayerProfile.PlayerProfile.Instance.AdjustCoins(resultsData.Coins * 2, "PostGameTripledReward");
        AnalyticsManager.Instance.TrackEvent(EventsList.watch_videoForCoins);

        (_view as PostGameBattleSendView).PlayDoubleCoinAnim(resultsData.Coins * 3);
    }
}
