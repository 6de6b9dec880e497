/*
 * Runs the popup shown to non-subscribers by wiring the view's skip and subscribe buttons to
 * handlers. Init, show, hide and update do nothing. Skip closes the popup at once. Subscribe first
 * opens the subscription confirmation popup and closes this one half a second later, through a
 * coroutine.
 */
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.Utils;
using UnityEngine;
using MELLENIA.Gameplay;

public class NonSubscriberPopupController : GuiBaseController  
{
    public override void OnInit()
    {

    }
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }
    public override void SubscribeViewEvents()
    {
        (_view as NonSubscriberPopupView).EvOnSkipButtonPressed += OnSkipButtonPressed;
        (_view as NonSubscriberPopupView).EvOnSubButtonPressed += OnSubscribeButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as NonSubscriberPopupView).EvOnSkipButtonPressed -= OnSkipButtonPressed;
        (_view as NonSubscriberPopupView).EvOnSubButtonPressed -= OnSubscribeButtonPressed;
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
    private void OnSubscribeButtonPressed()
    {

        // The half-second wait can only happen inside a coroutine, so the handler starts one and
        // returns at once.
        StartCoroutine(ShowNext());
    }
    private void OnSkipButtonPressed()
    {
        GUISystem.Instance.HidePopup("NonSubscriberMessagePopup");
    }

    System.Collections.IEnumerator ShowNext()
    {
        // The confirmation popup opens before this one closes, so for the 0.5 s wait both popups
        // are up together.
        GUISystem.Instance.ShowPopup("SubscriptionConfirmationPopup", null);
        yield return new WaitForSeconds(0.5f);
        GUISystem.Instance.HidePopup("NonSubscriberMessagePopup");
    }
}
