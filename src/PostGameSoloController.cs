/*
 * Drives the solo post-game screen that leads to the answers review. The results object arrives
 * through OnGuiShown and is kept for every later handler; without it, UpdateGui does nothing.
 * Ending the animation, closing, or confirming the tutorial step each navigate to ResultsAnswers
 * with the same results. The coin button offers a rewarded video that credits extra coins.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.GUI;
using MELLENIA.Callbacks;
using MELLENIA.Analytics;
using MELLENIA.Advertisement;
using MELLENIA.Cache;
using MELLENIA.Utils;


public class PostGameSoloController : GuiBaseController
{   private GameplayResultsContainerData resultsData;

    public PostGameSoloController() : base() { }

    public override void OnInit()
    { }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {   if (param != null && param.ContainsKey("resultsData"))
        {   resultsData = param["resultsData"] as GameplayResultsContainerData;
			UpdateGui(param);
        }
    }

    public override void OnGuiHidden()
    { }

    /// <summary>
    /// Each call with resultsData first asks ChallengesManager to send its messages and then
    /// refreshes the view, so OnGuiShown triggers a send every time the screen opens with results.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {   if (param != null && param.ContainsKey("resultsData"))
        {   ChallengesManager.Instance.SendMessages();
			_view.UpdateGui(param);
        }
    }

    /// <summary>
    /// The animation-end event and the close button both route to OnAnimEnded, so either one leaves
    /// for ResultsAnswers.
    /// </summary>
    public override void SubscribeViewEvents()
    {   (_view as PostGameSoloView).EvAnimationEnded += OnAnimEnded;
        (_view as PostGameSoloView).EvCloseButtonPressed += OnAnimEnded;
        (_view as PostGameSoloView).EvDoubleCoinsPressed += OnDoubleCoinsPressed;
        (_view as PostGameSoloView).EvOnTutOkButtonPressed += OnTutButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as PostGameSoloView).EvAnimationEnded -= OnAnimEnded;
        (_view as PostGameSoloView).EvCloseButtonPressed -= OnAnimEnded;
        (_view as PostGameSoloView).EvDoubleCoinsPressed -= OnDoubleCoinsPressed;
        (_view as PostGameSoloView).EvOnTutOkButtonPressed -= OnTutButtonPressed;
    }

    public override void SubscribeAppEvents()
    { }

    public override void UnsubscribeAppEvents()
    { }

    private void OnAnimEnded()
    {   
        GUISystem.Instance.NavigateAnim("ResultsAnswers", new Dictionary<string, object>()
        {
            { "resultsData", resultsData }
        }, true, true);
    }

    /// <summary>
    /// Advances the tutorial once before and once after navigating to ResultsAnswers, so one press
    /// moves the tutorial forward two steps.
    /// </summary>
    private void OnTutButtonPressed()
    {
        TutorialManager.Instance.RunNextStep(true);

        GUISystem.Instance.NavigateAnim("ResultsAnswers", new Dictionary<string, object>()
        {
            { "resultsData", resultsData }
        }, true, true);

        TutorialManager.Instance.RunNextStep(true);
    }

    private void OnDoubleCoinsPressed()
    {
        Debug.Log("Daily Reward - x3 Button Pressed");

        Singleton<AdvertisementModule>.Instance.ShowVideo(new SimpleCallback(VideoWatchedCallback));
    }

    private void VideoWatchedCallback()
    {
        Debug.Log("Daily Reward - videoWatchedCallback");

        // Same reward rule as the battle screen: Coins = 25 adds 50, and the animation shows 75.
        MELLENIA.PlayerProfile.PlayerProfile.Instance.AdjustCoins(this.resultsData.Coins * 2, "PostGameTripledReward");
        AnalyticsManager.Instance.TrackEvent(EventsList.watch_videoForCoins);

        (_view as PostGameSoloView).PlayDoubleCoinAnim(this.resultsData.Coins * 3);
    }
}
