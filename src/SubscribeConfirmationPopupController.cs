/*
 * Backs the subscription confirmation popup. The subscribe button starts a subscription purchase
 * when online; otherwise it shows the lost-connection popup with itself as the retry. Two buttons
 * open the legal pages in the system browser. Outcomes arrive as purchase module events: success
 * hides the popup and failure shows a warning message. The controller holds no state, and its GUI
 * lifecycle hooks do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.GUI;
using MELLENIA.Purchases;
using MELLENIA.Callbacks;
using MELLENIA.Analytics;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using DG.Tweening;

public class SubscribeConfirmationPopupController : GuiBaseController {

    public override void OnInit()
    {

    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {

    }

    public override void SubscribeViewEvents()
    {
        (_view as SubscribeConfirmationPopupView).EvOnExitButtonPressed += OnExitButtonPressed;
        (_view as SubscribeConfirmationPopupView).EvOnSubButtonPressed += OnSubButtonPressed;
        (_view as SubscribeConfirmationPopupView).EvOnPPButtonPressed += OnPrivacyButtonPressed;
        (_view as SubscribeConfirmationPopupView).EvOnToSButtonPressed += OnToSButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as SubscribeConfirmationPopupView).EvOnExitButtonPressed -= OnExitButtonPressed;
        (_view as SubscribeConfirmationPopupView).EvOnSubButtonPressed -= OnSubButtonPressed;
        (_view as SubscribeConfirmationPopupView).EvOnPPButtonPressed -= OnPrivacyButtonPressed;
        (_view as SubscribeConfirmationPopupView).EvOnToSButtonPressed -= OnToSButtonPressed;
    }

    public override void SubscribeAppEvents()
    {
        Singleton<PurchasesModule>.Instance.EvSubscriptionSuccessful += OnSubscriptionPurchased;
        // EvPurchaseFailed is the general purchase failure event. While subscribed, this handler
        // reacts to any failure it reports, not only subscription ones.
        Singleton<PurchasesModule>.Instance.EvPurchaseFailed += OnSubscriptionFailed;
    }

    public override void UnsubscribeAppEvents()
    {
        Singleton<PurchasesModule>.Instance.EvSubscriptionSuccessful -= OnSubscriptionPurchased;
        Singleton<PurchasesModule>.Instance.EvPurchaseFailed -= OnSubscriptionFailed;
    }

    public override void OnGuiHidden()
    {

    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {

    }

    void OnExitButtonPressed()
    {
        // Hides by the popup name SubscriptionConfirmationPopup, the same name used after a
        // successful subscription.
        MELLENIA.GUI.GUISystem.Instance.HidePopup("SubscriptionConfirmationPopup");
    }

    void OnSubButtonPressed()
    {
        // A retry from NewLostConnection calls this method again, so connectivity is checked again
        // before buying.
        if (Singleton<AppModes>.Instance.IsInternetAvailable)
        {
            Singleton<PurchasesModule>.Instance.BuySubscription();
        }
        else
        {
            Dictionary<string, object> param = new Dictionary<string, object>() {
                { "callback", new SimpleCallback(OnSubButtonPressed) },
                { "showBackButton", true }
            };
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewLostConnection", param);
        }
    }

    /// <summary>
    /// Hands the privacy policy address to Application.OpenURL, which opens it outside the app.
    /// </summary>
    void OnPrivacyButtonPressed()
    {
        Application.OpenURL("https://www.publisher.example/legal/privacy/");
    }

    void OnToSButtonPressed()
    {
        Application.OpenURL("https://www.publisher.example/legal/tos");
    }

    void OnSubscriptionPurchased(string code)
    {
        MELLENIA.GUI.GUISystem.Instance.HidePopup("SubscriptionConfirmationPopup");
    }

    /// <summary>
    /// Logs the error, then shows NewMessage as a warning. It uses localisation keys when
    /// localisation is on and literal English text under the same keys when off. This confirmation
    /// popup stays open.
    /// </summary>
    void OnSubscriptionFailed(string error)
    {
        Debug.LogErrorFormat("Subscription purchase failed: {0}", error);
        Dictionary<string, object> param = new Dictionary<string, object>();
        if (UILocalisation.Instance.Enabled)
        {
            param.Add("TitleLocalisationKey", "messagespopup_subscription_title");
            param.Add("MessageLocalisationKey", "messagespopup_subscription_message");
        }
        else
        {
            param.Add("TitleLocalisationKey", "Subscription failed to purchase!");
            param.Add("MessageLocalisationKey", "Your purchase of a weekly subscription has failed!");
        }
        param.Add("Warning", true);
        MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewMessage", param);
    }
}
