/*
 * Controls the NewLostConnection popup, which can carry a retry action. OnGuiShown stores an
 * optional "callback" parameter and forwards the parameters to the view. Retry hides the popup and
 * runs that action, while Back only hides it.
 */
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.GUI;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.PlayerProfile;

public class NewConnectionLostController : GuiBaseController
{
    private SimpleCallback _callback;

    public NewConnectionLostController()
    {
    }

    public override void OnGuiHidden()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // A null param leaves both the view and any earlier stored callback untouched.
        if (param != null)
        {
            if (param.ContainsKey("callback"))
            {
                _callback = param["callback"] as SimpleCallback;
            }

            UpdateGui(param);
        }
    }

    public override void OnInit()
    {
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }

    public override void SubscribeViewEvents()
    {
        (_view as NewConnectionLostView).EvRetryButtonPressed += OnRetry;
        (_view as NewConnectionLostView).EvBackButtonPressed += OnBack;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as NewConnectionLostView).EvRetryButtonPressed -= OnRetry;
        (_view as NewConnectionLostView).EvBackButtonPressed -= OnBack;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);
    }

    private bool InvokeCallback()
    {
        // The field is cleared before the call, so each stored callback runs at most once, and a
        // callback that shows this popup again with a new callback keeps the new one.
        var cb = _callback;
        _callback = null;

        if (cb != null)
        {
            cb();
            return true;
        }

        return false;
    }

    private void OnRetry()
    {
        GUISystem.Instance.HidePopup("NewLostConnection");

        if (InvokeCallback())
        {
            return;
        }
    }

    private void OnBack()
    {
        // Back leaves _callback in place, so a later show without a "callback" key keeps the
        // earlier one.
        GUISystem.Instance.HidePopup("NewLostConnection");
    }
}
