/*
 * Handles the popup shown to subscribers: its single OK button closes SubscriberMessagePopup and
 * then animates navigation to the Home screen.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.GUI;
using MELLENIA.Purchases;

public class SubscriberPopupController : GuiBaseController {

    public override void OnInit()
    {

    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {

    }

    public override void SubscribeViewEvents()
    {
        (_view as SubscriberPopupView).EvOnOkButtonPressed += OnOkButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as SubscriberPopupView).EvOnOkButtonPressed -= OnOkButtonPressed;
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }

    public override void OnGuiHidden()
    {

    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {

    }

    void OnOkButtonPressed()
    {
        // The popup is closed by its registered name first, and only then does navigation to Home
        // start.
        MELLENIA.GUI.GUISystem.Instance.HidePopup("SubscriberMessagePopup");
        GUISystem.Instance.NavigateAnim("Home");
    }
}
