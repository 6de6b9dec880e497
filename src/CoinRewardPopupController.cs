/*
 * Shows a coin reward popup and remembers the shown coin count. The double button plays a video ad
 * and, once the video has been watched, grants the count again and reopens the popup with the
 * doubled figure. Closing moves an active tutorial to its next step.
 */
using System.Collections.Generic;
using MELLENIA.Advertisement;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;

public class CoinRewardPopupController : GuiBaseController
{
    /// <summary>
    /// Updated only when a coinsCount entry is supplied, so a showing without it keeps the previous
    /// value, starting at zero.
    /// </summary>
    private int coins;
    
    public override void OnInit()
    {
    }
    
    public override void OnGuiHidden()
    {
        
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        if (param != null)
        {
            if (param.ContainsKey("coinsCount"))
            {
                // The unboxing cast needs the entry to be a boxed int; any other type throws here.
                coins = (int) param["coinsCount"];
            }
        }

        _view.UpdateGui(param);
    }
    
    
    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }
    
    public override void SubscribeViewEvents()
    {
        ((CoinRewardPopupView) _view).EvCloseButtonPressed += OnCloseButtonPressed;
        ((CoinRewardPopupView) _view).EvTutCloseButtonPressed += OnCloseButtonPressed;
        ((CoinRewardPopupView) _view).EvDoubleCoinsPressed += OnDoubleCoinsPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        ((CoinRewardPopupView) _view).EvCloseButtonPressed -= OnCloseButtonPressed;
        ((CoinRewardPopupView) _view).EvTutCloseButtonPressed -= OnCloseButtonPressed;
        ((CoinRewardPopupView) _view).EvDoubleCoinsPressed -= OnDoubleCoinsPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    } 
    
    private void OnDoubleCoinsPressed()
    {
        Debug.Log("Daily Reward - x2 Button Pressed");
        Singleton<AdvertisementModule>.Instance.ShowVideo(VideoWatchedCallback);
    }

    /// <summary>
    /// Grants the stored count once more, then reshows the popup with twice that count; for
    /// example, coins = 50 adds 50 and shows 100 with Doubled set.
    /// </summary>
    private void VideoWatchedCallback()
    {
        Debug.Log("Daily Reward - videoWatchedCallback");
        PlayerProfile.Instance.AdjustCoins(coins, "PostGameDoubledReward");
        
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("coinsCount", coins * 2);
        param.Add("Doubled",true);
        
        GUISystem.Instance.ShowPopup("CoinRewardPopup", param);
        // Refreshes the Top view so the new coin balance appears.
        GUISystem.Instance.UpdateView("Top");
    }
    
    private void OnCloseButtonPressed()
    {
        // The tutorial is advanced before the popup hides.
        if (TutorialManager.Instance.IsTutorialActive)
            TutorialManager.Instance.RunNextStep(true);
        
        GUISystem.Instance.HidePopup("CoinRewardPopup");
    }
}
