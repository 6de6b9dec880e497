/*
 * Runs a simple message popup: any dictionary it is shown or updated with goes straight to the
 * view, which is skipped while no view is set, and the OK button hides the "NewMessage" popup.
 */
using MELLENIA.Constants;
using MELLENIA.GUI;
using System.Collections.Generic;

public class NewMessageController : GuiBaseController
{
    public NewMessageController()
    {
    }

    public override void OnInit()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (_view == null)
        {
            return;
        }
        _view.UpdateGui(param);
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui(param);
    }

    public override void SubscribeViewEvents()
    {
        // The OK event is static on NewMessageView, so subscribing does not use the _view
        // instance.
        NewMessageView.EvOkButtonPressed += OnOkButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        NewMessageView.EvOkButtonPressed -= OnOkButtonPressed;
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

    private void OnOkButtonPressed()
    {
        GUISystem.Instance.HidePopup("NewMessage");
    }
}
