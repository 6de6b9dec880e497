/*
 * Shows a popup offering a weekly subscription, with skip and subscribe buttons that only raise
 * events. Each show refreshes the message and the subscribe button text, inserting the weekly
 * subscription price from the purchases module when UI localisation is enabled.
 */
using System;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Localization = MELLENIA.LocalizationModule.Localization;

public class NonSubscriberPopupView : GuiBaseView
{
    #region Private Variables

    private UITextbox title;
    private UITextbox message;
    private UIButton skipButton;
    private UIButton subscribeButton;

    private const string subButtonTextFormat = "{0}/{1}";

    #endregion

    #region Events

    public event Action EvOnSkipButtonPressed;
    public event Action EvOnSubButtonPressed;

    #endregion

    #region Init

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        title = container.GetElement<UITextbox>("Title");
        message = container.GetElement<UITextbox>("Message");
        
        skipButton = container.GetElement<UIButton>("SkipButton");
        skipButton.AddListener(() =>
        {
            if (EvOnSkipButtonPressed != null) EvOnSkipButtonPressed();
        });
        
        subscribeButton = container.GetElement<UIButton>("SubscribeButton");
        subscribeButton.AddListener(() =>
        {
            if (EvOnSubButtonPressed != null) EvOnSubButtonPressed();
        });
    }

    #endregion

    #region Methods Overrides

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // With localisation disabled, both texts keep whatever they already hold. Tokens are reset
        // before the price token is added, so a repeat call does not stack tokens from an earlier
        // show. The key is set and Localise runs after the token is in place.
        if (UnitySingleton<UILocalisation>.Instance.Enabled)
        {
            message.ResetLocalisationTokens();
            message.SetLocalisationToken(UILocalisation.TokenType.Price,
                MELLENIA.Utils.Singleton<MELLENIA.Purchases.PurchasesModule>.Instance.WeeklySubscriptionPrice, false);
            message.SetLocalisationKey("nonsubscriber_message");
            message.Localise();

            subscribeButton.Textbox.ResetLocalisationTokens();
            subscribeButton.Textbox.SetLocalisationToken(UILocalisation.TokenType.Price,
                MELLENIA.Utils.Singleton<MELLENIA.Purchases.PurchasesModule>.Instance.WeeklySubscriptionPrice, false);
            subscribeButton.Textbox.SetLocalisationKey("button_subscription");
            subscribeButton.Textbox.Localise();
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
        }
        else
        {
            container.Show();
            // UpdateGui runs on every show, so the price follows the current value in the
            // purchases module.
            UpdateGui();
        }
    }

    public override void HideGui()
    {
        // Mirrors ShowGui: without a container, the game object is deactivated instead.
        if (container == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            container.Hide();
        }
    }
    #endregion
}
