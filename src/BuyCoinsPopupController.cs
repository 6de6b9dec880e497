/*
 * Shows the coin shop popup. Each time it is shown, it reorders the purchase module's goods so
 * that subscription goods come after the others, with the rest sorted by coin cost, and then hands
 * the list to the view. A coin button closes this popup and opens the purchase confirmation with
 * the chosen amount, cost and short code. Purchase events from the module are logged, and a
 * success also shows a message view.
 */
using System.Collections.Generic;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.Purchases;
using MELLENIA.Utils;
using UnityEngine;

public class BuyCoinsPopupController : GuiBaseController
{
    public override void OnGuiHidden()
    {
               
    }
    
    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // Passes null because UpdateGui builds its own parameters.
        UpdateGui(null);
    }

    public override void OnInit()
    {
    }
    
    /// <summary>
    /// These subscriptions are matched by UnsubscribeAppEvents; every purchase from the module
    /// reaches these handlers while they are attached.
    /// </summary>
    public override void SubscribeAppEvents()
    {
        Singleton<PurchasesModule>.Instance.EvPurchaseStarted += OnPurchaseStarted;
        Singleton<PurchasesModule>.Instance.EvPurchaseSuccessfull += OnPurchaseSuccessful;
        Singleton<PurchasesModule>.Instance.EvPurchaseFailed += OnPurchaseFailed;
    }

    public override void UnsubscribeAppEvents()
    {
        Singleton<PurchasesModule>.Instance.EvPurchaseStarted -= OnPurchaseStarted;
        Singleton<PurchasesModule>.Instance.EvPurchaseSuccessfull -= OnPurchaseSuccessful;
        Singleton<PurchasesModule>.Instance.EvPurchaseFailed -= OnPurchaseFailed;
    }

    public override void SubscribeViewEvents()
    {
        ((BuyCoinsPopupView) _view).EvCoinButtonPressed += OnCoinButtonPressed;
        ((BuyCoinsPopupView) _view).EvCloseButtonPressed += OnCloseButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        ((BuyCoinsPopupView) _view).EvCoinButtonPressed -= OnCoinButtonPressed;
        ((BuyCoinsPopupView) _view).EvCloseButtonPressed -= OnCloseButtonPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Any incoming parameters are replaced; the view only ever receives the sorted goods under
        // the data key.
        param = new Dictionary<string, object>();
        var data = ((PurchasesModule) Singleton<PurchasesModule>.Instance).PurchasesData;
        // The comparator puts a good whose shortCode contains subs after the other good, and
        // orders the rest by currency1Cost, for example 100 before 250. A null on either side
        // compares as equal.
        data.Sort((VirtualGood x, VirtualGood y) =>
        {
            if (x == null || y == null)
                return 0;

            if (x.shortCode.Contains("subs"))
                return 1;

            if (y.shortCode.Contains("subs"))
                return -1;
            
            return x.currency1Cost.CompareTo(y.currency1Cost);
        });

        param.Add("data", data);
        
        _view.UpdateGui(param);
    }

    private void OnCoinButtonPressed(int Amount, string cost, string shortCode)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        // Coin purchase details go to the confirmation popup under the keys it reads: amount,
        // displayed cost and short code.
        param.Add("PurchaseType", PurchaseConfirmView.PurchaseType.Coin);
        param.Add("CoinVal", Amount);
        param.Add("coinCurrencyVal", cost);
        param.Add("ShortCode", shortCode);

        // This popup is hidden before the confirmation opens, so only one of the two is visible.
        GUISystem.Instance.HidePopup("BuyCoinsPopup");
        GUISystem.Instance.ShowPopup("PurchaseConfirmPopup", param);
    }

    private void OnPurchaseStarted(VirtualGood good)
    {
        Debug.LogFormat("Started purchase for: {0}", good.name);
    }

    private void OnPurchaseSuccessful(string obj)
    {
        Debug.LogFormat("Successfully purchased: {0}", obj);
        var param = new Dictionary<string, object>();
        
        // The purchased item is quoted by the string the module reports.
        param.Add("messageDescOnly", string.Format("Successfully purchased '{0}'", obj));

        GUISystem.Instance.ShowView("Message", param);
    }

    private void OnPurchaseFailed(string obj)
    {
        Debug.LogErrorFormat("Failed to purchase: {0}", obj);
    }

    private void OnCloseButtonPressed()
    {
        GUISystem.Instance.HidePopup("BuyCoinsPopup");
    }
}
