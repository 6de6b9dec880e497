/*
 * Handles the confirmation popup for buying coins, music packs or energy. OnGuiShown remembers the
 * coin product code when the request is a coin purchase. The view raises one yes event per
 * purchase kind, plus a no event. Coin purchases need an internet connection and go through the
 * purchases module; packs are bought through the player profile and energy through
 * EnergyController. Each successful path refreshes the affected views and hides
 * PurchaseConfirmPopup.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.Cache;
using MELLENIA.Analytics;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Purchases;
using MELLENIA.Utils;


public class PurchaseConfirmController : GuiBaseController
{
    /// <summary>
    /// Product code for a coin purchase; it is cleared on every show and set only when PurchaseType
    /// is Coin, so for other types it stays null.
    /// </summary>
    private string coinShortCode;


    public PurchaseConfirmController() : base() { }

    public override void OnGuiHidden()
    {
        this.UpdateGui(null);
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        this.coinShortCode = null;
        if (param != null)
        {
            if (param.ContainsKey("PurchaseType"))
            {
                // The entry is unboxed directly, so a value of an unrelated type, such as a
                // string, makes this cast throw.
                PurchaseConfirmView.PurchaseType type = (PurchaseConfirmView.PurchaseType)param["PurchaseType"];
                switch (type)
                {
                    case PurchaseConfirmView.PurchaseType.Coin:
                        this.coinShortCode = param["ShortCode"] as string;
                        break;
                }
            }
        }
        // The view is updated on every show, including when param is null or has no PurchaseType.
        this._view.UpdateGui(param);
    }

    public override void OnInit()
    { }

    public override void SubscribeAppEvents()
    { }


    public override void UnsubscribeAppEvents()
    { }

    public override void SubscribeViewEvents()
    {
        (this._view as PurchaseConfirmView).EvYesCoinButtonPressed += OnYesCoinButtonPressed;
        (this._view as PurchaseConfirmView).EvYesPackButtonPressed += OnYesPackButtonPressed;
        (this._view as PurchaseConfirmView).EvYesEnergyButtonPressed += OnYesEnergyButtonPressed;
        (this._view as PurchaseConfirmView).EvNoButtonPressed += OnNoButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (this._view as PurchaseConfirmView).EvYesCoinButtonPressed -= OnYesCoinButtonPressed;
        (this._view as PurchaseConfirmView).EvYesPackButtonPressed -= OnYesPackButtonPressed;
        (this._view as PurchaseConfirmView).EvYesEnergyButtonPressed -= OnYesEnergyButtonPressed;
        (this._view as PurchaseConfirmView).EvNoButtonPressed -= OnNoButtonPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    { }

    private void OnYesCoinButtonPressed()
    {
        // When offline, the lost-connection popup gets this same method as its callback, so a
        // retry repeats the connectivity check before starting the purchase.
        if (Singleton<AppModes>.Instance.IsInternetAvailable)
        {
            Singleton<PurchasesModule>.Instance.StartPurchase(this.coinShortCode);

            // The popup is hidden as soon as StartPurchase returns; crediting the coins is not
            // handled in this class.
            GUISystem.Instance.UpdateView("Top");
            GUISystem.Instance.HidePopup("PurchaseConfirmPopup");

            AnalyticsManager.Instance.TrackEvent(EventsList.buyCoinsButtonTapped);
        }
        else
        {
            Dictionary<string, object> popupDict = new Dictionary<string, object>()
            {
                { "callback", new SimpleCallback(OnYesCoinButtonPressed) },
                { "showBackButton", true }
            };
            GUISystem.Instance.ShowPopup("NewLostConnection", popupDict);
        }
    }

    private void OnYesPackButtonPressed(MusicBundle bundle)
    {
        // A failed BuyBundle logs and returns with the confirm popup still open; on success, the
        // top bar, pack list and store are refreshed before the unlocked pack is announced by its
        // bundleId.
        if (!MELLENIA.PlayerProfile.PlayerProfile.Instance.BuyBundle(bundle, false))
        {
            Debug.LogErrorFormat("ERROR: Could not buy bundle '{0}'", bundle.Name);
            return;
        }

        Debug.LogFormat("Bought bundle '{0}'", bundle.Name);

        this.UpdateGui();

        GUISystem.Instance.UpdateView("Top");
        GUISystem.Instance.UpdateView("PackSelect");
        GUISystem.Instance.UpdateView("StoreView");

        GUISystem.Instance.HidePopup("PurchaseConfirmPopup");

        //Show Unlocked Packs Popup
        Dictionary<string, object> popupDict = new Dictionary<string, object>();
        popupDict.Add("bundle", bundle.bundleId);
        GUISystem.Instance.ShowPopup("UnlockedPackPopup", popupDict);
    }

    private void OnYesEnergyButtonPressed(int index)
    {

        bool couldBuy = false;

        // Any positive index selects the large pack, and zero or a negative index selects the
        // small one: 1 is large, 0 is small.
        if (index > 0)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();

            couldBuy = Singleton<EnergyController>.Instance.TryToBuyLargePack();
            if (couldBuy)
            {
                AnalyticsManager.Instance.TrackEvent(EventsList.buy_large_energy);
            }
        }
        else
        {
            couldBuy = Singleton<EnergyController>.Instance.TryToBuyLittlePack();
            if (couldBuy)
            {
                AnalyticsManager.Instance.TrackEvent(EventsList.buy_little_energy);
            }
        }

        // When the chosen pack could not be bought, the confirm popup stays open and
        // NeedMoreCoinsPopup is shown as well.
        if (couldBuy == false)
        {
            OnNotEnoughMoney();
        }
        else
        {
            GUISystem.Instance.UpdateView("Top");

            Dictionary<string, object> paramMess = new Dictionary<string, object>();
            // Uses the same index test as above, so the message names the pack size that was
            // attempted.
            paramMess.Add("messageDescOnly", string.Format("Successfully bought {0} energy pack", index > 0 ? "large" : "small"));
            GUISystem.Instance.ShowView("Message", paramMess);

            GUISystem.Instance.HidePopup("PurchaseConfirmPopup");
        }
    }

    private void OnNoButtonPressed()
    {
        GUISystem.Instance.HidePopup("PurchaseConfirmPopup");
    }

    private void OnNotEnoughMoney()
    {
        GUISystem.Instance.ShowPopup("NeedMoreCoinsPopup");
    }
}
