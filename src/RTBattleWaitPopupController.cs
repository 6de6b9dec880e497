/*
 * Controls the popup shown while waiting on a real-time battle invite. Both the view's cancel
 * button and the back action decline the player's own invite through RTPVPModule. Cancel then
 * hides the "RTBattleWait" popup itself, while back leaves closing to the base controller.
 */
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.RTPVP;
using MELLENIA.Utils;

public class RTBattleWaitPopupController : GuiBaseController
{
    public RTBattleWaitPopupController()
    {
    }

    public override void OnInit()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
    }

    public override void OnGuiHidden()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }

    public override void SubscribeViewEvents()
    {
        (_view as RTBattleWaitPopupView).EvCancelButtonPressed += OnCancelButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as RTBattleWaitPopupView).EvCancelButtonPressed -= OnCancelButtonPressed;
    }

    private void OnCancelButtonPressed()
    {
        // The invite is declined before the popup is hidden.
        Singleton<RTPVPModule>.Instance.DeclineMyInvite();
        GUISystem.Instance.HidePopup("RTBattleWait");
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }

    public override void OnBackPressed()
    {
        Singleton<RTPVPModule>.Instance.DeclineMyInvite();
        base.OnBackPressed();
    }
}
