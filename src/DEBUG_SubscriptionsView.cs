/*
 * A debug view with two buttons, one to buy a subscription and one to check its status, each
 * forwarding presses to its own event with no arguments. The view keeps no state, UpdateGui does
 * nothing, and the popup stays open after either press, so any result has to be shown elsewhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class DEBUG_SubscriptionsView : MELLENIA.GUI.GuiBaseView
{
    public event Action EvBuySubscriptionButtonPressed;
    public event Action EvCheckSubscriptionStatusButtonPressed;

    private UIButton buySubButton;
    private UIButton checkSubStatusButton;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        // The buttons are resolved by these child names only after container.Initialise has run,
        // which is the same order every view here uses.
        buySubButton = container.GetElement<UIButton>("BuySubButton");
        buySubButton.AddListener(OnBuySubscriptionButtonPressed);
        checkSubStatusButton = container.GetElement<UIButton>("CheckSubStatusButton");
        checkSubStatusButton.AddListener(OnCheckSubscriptionStatusButtonPressed);
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }
        container.Show();
    }

    public override void HideGui()
    {
        if (container == null)
        {
            gameObject.SetActive(false);
            return;
        }

        container.Hide();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }

    /// <summary>
    /// Each handler is skipped when no listener is attached, so a press then has no effect.
    /// </summary>
    private void OnBuySubscriptionButtonPressed()
    {
        if(EvBuySubscriptionButtonPressed != null)
        {
            EvBuySubscriptionButtonPressed();
        }
    }

    private void OnCheckSubscriptionStatusButtonPressed()
    {
        if(EvCheckSubscriptionStatusButtonPressed != null)
        {
            EvCheckSubscriptionStatusButtonPressed();
        }
    }
}
