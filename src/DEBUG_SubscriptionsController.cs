/*
 * Debug screen that passes its two button presses to the PurchasesModule singleton: one buys a
 * subscription and the other checks subscription status. The controller holds no state and listens
 * to no app events. UpdateGui forwards whatever parameters it receives to the view, and showing
 * the screen refreshes it with none.
 */
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.Purchases;
using MELLENIA.Utils;
using System.Collections.Generic;

public class DEBUG_SubscriptionsController : GuiBaseController
{
    public DEBUG_SubscriptionsController()
    {
        
    }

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
        _view.UpdateGui(param);
    }

    public override void SubscribeViewEvents()
    {
        (_view as DEBUG_SubscriptionsView).EvBuySubscriptionButtonPressed += OnBuySubscriptionButtonPressed;
        (_view as DEBUG_SubscriptionsView).EvCheckSubscriptionStatusButtonPressed += OnCheckSubscriptionStatusButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as DEBUG_SubscriptionsView).EvBuySubscriptionButtonPressed -= OnBuySubscriptionButtonPressed;
        (_view as DEBUG_SubscriptionsView).EvCheckSubscriptionStatusButtonPressed -= OnCheckSubscriptionStatusButtonPressed;
    }

    /// <summary>
    /// Nothing in this controller reacts to the outcome, and the view is not refreshed after either
    /// call.
    /// </summary>
    private void OnBuySubscriptionButtonPressed()
    {
        Singleton<PurchasesModule>.Instance.BuySubscription();
    }

    private void OnCheckSubscriptionStatusButtonPressed()
    {
        Singleton<PurchasesModule>.Instance.CheckSubscriptions();
    }

    public override void SubscribeAppEvents()
    {

    }

    public override void UnsubscribeAppEvents()
    {

    }
}
