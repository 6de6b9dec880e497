/*
 * Drives the store screen. It gathers featured bundles, the purchase catalogue and the energy
 * restore time into one parameter dictionary for the view. It turns view button events into
 * popups, screen navigation or rewarded video requests. Coin and energy purchases are not
 * completed here: they open PurchaseConfirmPopup with a PurchaseType code. Purchase module events
 * and energy changes refresh the view, the Top view or the energy timer. Rewarded energy videos
 * are rate limited by a Unix-seconds stamp in PlayerPrefs, which is written after a reward and
 * read before the next video.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.GUI;
using MELLENIA.Purchases;
using MELLENIA.Callbacks;
using MELLENIA.Advertisement;
using MELLENIA.Analytics;
using DG.Tweening;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using System;
using MELLENIA.Cache;
using MELLENIA.Constants;

public class StoreController : GuiBaseController {

    /// <summary>
    /// PlayerPrefs key for the Unix-seconds time of the last energy video reward.
    /// OnVideoRewardReceived writes it, and OnPlayAdButtonPressed compares it with
    /// RewardedVideoTimeout.
    /// </summary>
    private const string VideoSeenAtPsKey = "lastVideoSeenAt";

    public override void OnInit()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui();
    }

    public override void OnGuiHidden()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // The view gets a fresh dictionary built here, and any param a caller passes is replaced.
        // The keys are bundles (only when the provider returns a list), data and energyTimestamp.
        param = new Dictionary<string, object>();
        var bundles = MELLENIAContentProvider.Instance.GetFeaturedBundles();

        if (bundles != null)
            param.Add("bundles", bundles);

        var purchases = Singleton<PurchasesModule>.Instance.PurchasesData;
        // Sorts whatever list PurchasesData returns, in place. Subscription items (short code
        // containing subs) go after all others, and within each group items go by ascending
        // currency1Cost. For example, coins_big, subs_weekly and coins_small become the two coin
        // items in cost order, then subs_weekly, even if the subscription costs less. A null entry
        // compares equal to anything.
        purchases.Sort((x, y) => {
            if (x == null || y == null)
                return 0;
            bool xSubs = x.shortCode.Contains("subs");
            bool ySubs = y.shortCode.Contains("subs");
            if (xSubs != ySubs)
                return xSubs ? 1 : -1;
            return x.currency1Cost.CompareTo(y.currency1Cost);
        });
        param.Add("data", purchases);
        // The restore stamp is sent as a Unix-seconds string. OnEnergyChanged later passes the
        // unconverted stamp to UpdateEnergyTimestamp.
        param.Add("energyTimestamp", Converter.SecondsFromDateUnix(PlayerProfile.Instance.EnergyRestoreStamp).ToString());
        _view.UpdateGui(param);
    }

    /// <summary>
    /// Each handler added here has a matching removal in UnsubscribeViewEvents. Both methods cast
    /// _view to StoreView, so a view of any other type makes the cast null and the access throw.
    /// </summary>
    public override void SubscribeViewEvents()
    {
        (_view as StoreView).EvCoinAdButtonPressed += OnCoinAdButtonPressed;
        (_view as StoreView).EvCoinButtonPressed += OnCoinButtonPressed;
        (_view as StoreView).EvPackButtonPressed += OnPackButtonPressed;
        (_view as StoreView).EvEnergyButtonPressed += OnEnergyButtonPressed;
        (_view as StoreView).EvPlayAdButtonPressed += OnPlayAdButtonPressed;
        (_view as StoreView).EvMorePacksButtonPressed += OnSeeMorePressed;
        (_view as StoreView).EvPlayAllTabButtonPressed += OnPlayAllTabButtonPressed;
        (_view as StoreView).EvVIPPromoPressed += OnVIPAdPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as StoreView).EvCoinAdButtonPressed -= OnCoinAdButtonPressed;
        (_view as StoreView).EvCoinButtonPressed -= OnCoinButtonPressed;
        (_view as StoreView).EvPackButtonPressed -= OnPackButtonPressed;
        (_view as StoreView).EvEnergyButtonPressed -= OnEnergyButtonPressed;
        (_view as StoreView).EvPlayAdButtonPressed -= OnPlayAdButtonPressed;
        (_view as StoreView).EvMorePacksButtonPressed -= OnSeeMorePressed;
        (_view as StoreView).EvPlayAllTabButtonPressed -= OnPlayAllTabButtonPressed;
        (_view as StoreView).EvVIPPromoPressed -= OnVIPAdPressed;
    }

    void OnVIPAdPressed()
    {
        MELLENIA.GUI.GUISystem.Instance.ShowPopup("NonSubscriberMessagePopup");
    }

    void OnSeeMorePressed()
    {
        MELLENIA.GUI.GUISystem.Instance.NavigateAnim("PackSelect");
    }

    /// <summary>
    /// Owned bundles open PackStats under the key bundleId, and unowned ones open LockedPackPopup
    /// under the key bundle. The two destinations expect different key names, and the featured flag
    /// does not change the route.
    /// </summary>
    void OnPlayAllTabButtonPressed(MusicBundle playlist, bool owned, bool featured)
    {
        if(owned)
        {
            Debug.Log("Bundle has been bought, open pack info screen");
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("bundleId", playlist.bundleId);
            MELLENIA.GUI.GUISystem.Instance.NavigateAnim("PackStats", param);
            Debug.LogFormat("Play game with bundle {0}", playlist.bundleId);
        }
        else
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("bundle", playlist.bundleId);
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("LockedPackPopup", param);
            Debug.LogFormat("Purchase bundle {0}", playlist.bundleId);
        }
    }

    #region UI Callbacks

    /// <summary>
    /// When offline, it shows NewLostConnection with this same method as the retry callback, so a
    /// retry runs the connection check again.
    /// </summary>
    void OnCoinAdButtonPressed()
    {
        if (Singleton<AppModes>.Instance.IsInternetAvailable)
        {
            // Stores the Unix seconds of 02:00 UTC on the current UTC day, whatever the time of
            // pressing. For example, pressing at 17:30 UTC stores the same value as pressing at
            // 03:00 UTC that day. The value is written before the video is requested.
            PlayerPrefs.SetInt("last25CoinRewardReceived", Converter.SecondsFromDateUnix(DateTime.UtcNow.Date.AddHours(2)));
            Debug.Log("Store - ClaimCoins Pressed");
            Singleton<AdvertisementModule>.Instance.ShowVideo(new SimpleCallback(VideoWatchedCallback));
        }
        else
        {
            Dictionary<string, object> param = new Dictionary<string, object>() {
                { "callback", new SimpleCallback(OnCoinAdButtonPressed) },
                { "showBackButton", true }
            };
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewLostConnection", param);
        }
    }

    /// <summary>
    /// Runs as the rewarded video callback. It logs analytics, grants 25 coins, then refreshes the
    /// Top view and this store so the new balance shows.
    /// </summary>
    void VideoWatchedCallback()
    {
        MELLENIA.Analytics.AnalyticsManager.Instance.TrackEvent(EventsList.earnCoinsButtonTapped);

        Debug.Log("Daily Reward - videoWatchedCallback");
        PlayerProfile.Instance.AdjustCoins(25, "Daily 25 coins reward");


        MELLENIA.GUI.GUISystem.Instance.UpdateView("Top");
        UpdateGui();
    }

    /// <summary>
    /// PurchaseType 0 marks a coin purchase for PurchaseConfirmPopup. The cost string and short
    /// code pass through unchanged.
    /// </summary>
    void OnCoinButtonPressed(int Amount, string cost, string shortCode)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("PurchaseType", 0);
        param.Add("CoinVal", Amount);
        param.Add("coinCurrencyVal", cost);
        param.Add("ShortCode", shortCode);
        MELLENIA.GUI.GUISystem.Instance.ShowPopup("PurchaseConfirmPopup", param);
    }

    void OnPackButtonPressed(MusicBundle bundle, bool owned)
    {
        if(!owned)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("bundle", bundle.bundleId);
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("LockedPackPopup", param);
        }
        else
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("bundleId", bundle.bundleId);
            MELLENIA.GUI.GUISystem.Instance.NavigateAnim("PackStats", param);
        }
        
    }

    /// <summary>
    /// PurchaseType 2 marks an energy purchase. Any index above zero picks the large pack, while
    /// zero or a negative index picks the little one. Counts and prices are sent as strings.
    /// </summary>
    void OnEnergyButtonPressed(int index)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("PurchaseType", 2);
        param.Add("index", index);
        if(index > 0)
        {
            param.Add("EnergyVal", Singleton<AppConstants>.Instance.LargeEnergyCount.ToString());
            param.Add("CoinVal", Singleton<AppConstants>.Instance.LargeEnergyPrice.ToString());
        }
        else
        {
            param.Add("EnergyVal", Singleton<AppConstants>.Instance.LittleEnergyCount.ToString());
            param.Add("CoinVal", Singleton<AppConstants>.Instance.LittleEnergyPrice.ToString());
        }
        MELLENIA.GUI.GUISystem.Instance.ShowPopup("PurchaseConfirmPopup", param);
    }

    /// <summary>
    /// A video is allowed only when more seconds than RewardedVideoTimeout have passed since the
    /// stored stamp. With no stamp, the default 0 maps to the Unix epoch, so the first request
    /// passes. For example, with a timeout of 3600 and a last reward 1800 seconds ago, the player
    /// gets the warning popup.
    /// </summary>
    void OnPlayAdButtonPressed()
    {
        if (Singleton<AppModes>.Instance.IsInternetAvailable)
        {
            var lastVideoReceivePs = PlayerPrefs.GetInt(VideoSeenAtPsKey, 0);
            var lastVideoDate = Converter.DateTimeFormSecondsUnix(lastVideoReceivePs);
            var timeSpan = DateTime.UtcNow - lastVideoDate;
            if (timeSpan.TotalSeconds > Singleton<AppConstants>.Instance.RewardedVideoTimeout)
            {
                Singleton<AdvertisementModule>.Instance.ShowVideo(new SimpleCallback(OnVideoRewardReceived));
            }
            else
            {
                Debug.Log("Can only watch video once per hour");
                Dictionary<string, object> param = new Dictionary<string, object>();
                // With localisation on, the keys name localisation entries. With it off, the same
                // keys carry literal English text for NewMessage to show.
                if (UILocalisation.Instance.Enabled)
                {
                    param.Add("TitleLocalisationKey", "messagespopup_no_adreward_title");
                    param.Add("MessageLocalisationKey", "messagespopup_no_adreward_message");
                }
                else
                {
                    param.Add("TitleLocalisationKey", "Ad Reward Unavailable");
                    param.Add("MessageLocalisationKey", "You can receive energy from a Ad once every Hour");
                }                
                param.Add("Warning", true);
                MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewMessage", param);
            }
        }
        else
        {
            Dictionary<string, object> param = new Dictionary<string, object>() {
                { "callback", new SimpleCallback(OnPlayAdButtonPressed) },
                { "showBackButton", true }
            };
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewLostConnection", param);
        }
    }

    /// <summary>
    /// Grants VideoEnergyCount energy, then stamps the current UTC time, which starts the timeout
    /// that OnPlayAdButtonPressed checks.
    /// </summary>
    private void OnVideoRewardReceived()
    {
        EnergyController.Instance.AdjustEnergy(AppConstants.Instance.VideoEnergyCount);
        var data = new Dictionary<string, object>();
        PlayerPrefs.SetInt(VideoSeenAtPsKey, Converter.SecondsFromDateUnix(DateTime.UtcNow));
        AnalyticsManager.Instance.TrackEvent(EventsList.try_Watch_video_energy);
    }

    void OnBackButtonPressed()
    {
        MELLENIA.GUI.GUISystem.Instance.NavigateBack();
    }

    #endregion

    #region AppEvents

    //Purchases
    public override void SubscribeAppEvents()
    {
        // Every subscription here, including the static EvEnergyChanged, is removed in
        // UnsubscribeAppEvents. Without that removal, this controller would keep receiving events.
        Singleton<PurchasesModule>.Instance.EvProductDetailsUpdated += OnProductDetailsUpdated;
        Singleton<PurchasesModule>.Instance.EvPurchaseStarted += OnPurchaseStarted;
        Singleton<PurchasesModule>.Instance.EvPurchaseSuccessfull += OnPurchaseSuccessful;
        Singleton<PurchasesModule>.Instance.EvPurchaseFailed += OnPurchaseFailed;

        PlayerProfile.EvEnergyChanged += OnEnergyChanged;
    }

    public override void UnsubscribeAppEvents()
    {
        Singleton<PurchasesModule>.Instance.EvProductDetailsUpdated -= OnProductDetailsUpdated;
        Singleton<PurchasesModule>.Instance.EvPurchaseStarted -= OnPurchaseStarted;
        Singleton<PurchasesModule>.Instance.EvPurchaseSuccessfull -= OnPurchaseSuccessful;
        Singleton<PurchasesModule>.Instance.EvPurchaseFailed -= OnPurchaseFailed;

        PlayerProfile.EvEnergyChanged -= OnEnergyChanged;
    }

    void OnProductDetailsUpdated()
    {
        UpdateGui();
    }

    void OnPurchaseStarted (VirtualGood good)
    {
        Debug.LogFormat("Started purchase for: {0}", good.name);
    }

    /// <summary>
    /// Records the purchased identifier under Purchased and refreshes the Top view. The store list
    /// itself is not rebuilt here.
    /// </summary>
    void OnPurchaseSuccessful (string obj)
    {
        Debug.LogFormat("Successfully purchased: {0}", obj);
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("Purchased", obj);
        AnalyticsManager.Instance.TrackEvent(EventsList.complete_purchase, data);

        MELLENIA.GUI.GUISystem.Instance.UpdateView("Top");
    }

    void OnPurchaseFailed (string obj)
    {
        Debug.LogErrorFormat("Failed to purchase: {0}", obj);
    }

    /// <summary>
    /// The delta is ignored, and only the current restore stamp is pushed to the view.
    /// </summary>
    void OnEnergyChanged(int delta)
    {
        (_view as StoreView).UpdateEnergyTimestamp(PlayerProfile.Instance.EnergyRestoreStamp);
    }
 
    #endregion
}
