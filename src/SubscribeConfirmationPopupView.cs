/*
 * Shows the subscription confirmation popup. OnInit wires the privacy policy, terms, subscribe and
 * exit buttons to events that other code handles. Each ShowGui refreshes the message with the
 * current weekly subscription price when localisation is on. Without a UIContainer, showing and
 * hiding only toggle the GameObject.
 */
using System;
using System.Collections.Generic;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;
using MELLENIA.Purchases;

public class SubscribeConfirmationPopupView : MELLENIA.GUI.GuiBaseView
{
  private const string subButtonTextFormat = "{0}/{1}";

  public event Action EvOnExitButtonPressed;

  public event Action EvOnSubButtonPressed;

  public event Action EvOnPPButtonPressed;

  struct InfoPanel
  {
    public UIContainer container;
    public UITextbox title;
    public UITextbox message;
    public UIButton pivacyPolicyButton;
    public UIButton ToSButton;
  }

  public event Action EvOnToSButtonPressed;

  SubscribeConfirmationPopupView.InfoPanel Panel;
  UIButton exitButton;
  UIButton subButton;

  #region BaseGuiView implementation
  public override void OnInit()
  {
    container = GetComponent<UIContainer>();
    container.Initialise();

    Panel.container = container.GetContainer("InfoPanel");
    Panel.title = Panel.container.GetElement<UITextbox>("Title");
    Panel.message = Panel.container.GetElement<UITextbox>("Message");
    Panel.pivacyPolicyButton = Panel.container.GetElement<UIButton>("PrivacyButton");
    Panel.pivacyPolicyButton.AddListener(()=>
    {
      if(EvOnPPButtonPressed != null)
      {
        EvOnPPButtonPressed();
      }
    });

    Panel.ToSButton = Panel.container.GetElement<UIButton>("T&CButton");
    Panel.ToSButton.AddListener(()=>
    {
      if(EvOnToSButtonPressed != null)
      {
        EvOnToSButtonPressed();
      }
    });

    subButton = container.GetElement<UIButton>("SubscribeButton");
    subButton.AddListener(()=>
    {
      if(EvOnSubButtonPressed != null)
      {
        EvOnSubButtonPressed();
      }
    });

    exitButton = container.GetElement<UIButton>("ExitButton");
    exitButton.AddListener(()=>
    {
      if(EvOnExitButtonPressed != null)
      {
        EvOnExitButtonPressed();
      }
    });
  }

  /// <summary>
  /// Tokens are cleared and the price token is set before the key is applied and Localise runs, so
  /// the message is built with the current weekly price. Without localisation, the message text is
  /// left as it is.
  /// </summary>
  public override void UpdateGui(Dictionary<string, object> param = null)
  {
    if(UILocalisation.Instance.Enabled)
    {
      Panel.message.ResetLocalisationTokens();
      Panel.message.SetLocalisationToken(UILocalisation.TokenType.Price, PurchasesModule.Instance.WeeklySubscriptionPrice, false);
      Panel.message.SetLocalisationKey("subscribeconfirmation_message");
      Panel.message.Localise();
    }
  }

  public override void ShowGui(Dictionary<string, object> param = null)
  {
    // A temporary way to make sure these views display ok
    if(container == null)
    {
      gameObject.SetActive(true);
      return;
    }

    container.Show();
    // Refreshes the price on every show, since nothing else in this view sets it.
    UpdateGui();
  }

  public override void HideGui()
  {
    if(container == null)
    {
      // Mirrors ShowGui's fallback when no container was found.
      gameObject.SetActive(false);
      return;
    }

    container.Hide();
  }
  #endregion
}
