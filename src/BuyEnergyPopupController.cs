/*
 * Shows the energy shop popup, which offers a small and a large energy pack. A button press picks
 * one of the two packs from app constants, closes this popup and opens the purchase confirmation
 * with the energy amount and coin price. Purchase events from the module are logged, and a success
 * also shows a message view.
 */
using System.Collections.Generic;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Purchases;
using MELLENIA.Utils;
using UnityEngine;

public class BuyEnergyPopupController : GuiBaseController
{
    public override void OnGuiHidden()
    {
               
    }
    
    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui(null);
    }

    public override void OnInit()
    {
    }
    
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
        ((BuyEnergyPopupView) _view).EvEnergyButtonPressed += OnEnergyButtonPressed;
        ((BuyEnergyPopupView) _view).EvCloseButtonPressed += OnCloseButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        ((BuyEnergyPopupView) _view).EvEnergyButtonPressed -= OnEnergyButtonPressed;
        ((BuyEnergyPopupView) _view).EvCloseButtonPressed -= OnCloseButtonPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // The parameters are ignored; the view draws the offer from its own data.
        _view.UpdateGui();
    }

    private void OnEnergyButtonPressed(int index)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("PurchaseType", PurchaseConfirmView.PurchaseType.Energy);
        param.Add("index", index);
        
        // Any index above zero selects the large pack; zero or a negative index selects the small
        // one. For example, index 1 passes the large count and price.
        if (index > 0)
        {
            // Both values are passed as strings, so the confirmation popup receives text rather
            // than numbers.
            param.Add("EnergyVal", Singleton<AppConstants>.Instance.LargeEnergyCount.ToString());
            param.Add("CoinVal", Singleton<AppConstants>.Instance.LargeEnergyPrice.ToString());
        }
        else
        {
            param.Add("EnergyVal", Singleton<AppConstants>.Instance.LittleEnergyCount.ToString());
            param.Add("CoinVal", Singleton<AppConstants>.Instance.LittleEnergyPrice.ToString());
        }

        // This popup closes before the confirmation opens.
        GUISystem.Instance.HidePopup("BuyEnergyPopup");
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
        
        param.Add("messageDescOnly", string.Format("Successfully purchased '{0}'", obj));

        // The success message appears as a view over the current screen.
        GUISystem.Instance.ShowView("Message", param);
    }

    private void OnPurchaseFailed(string obj)
    {
        Debug.LogErrorFormat("Failed to purchase: {0}", obj);
    }

    private void OnCloseButtonPressed()
    {
        GUISystem.Instance.HidePopup("BuyEnergyPopup");
    }
}
