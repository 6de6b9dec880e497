using MELLENIA.GUI;
using System.Collections.Generic;

/// <summary>
/// Controller for the one-line message view; it passes its parameters to the view and hides the
/// view on OK.
/// </summary>
public class MessageController : GuiBaseController
{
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
        (_view as MessageView).EvOkButtonPressed += OnOkButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as MessageView).EvOkButtonPressed -= OnOkButtonPressed;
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
        // Shown with ShowView, not as a popup, so it is hidden the same way.
        GUISystem.Instance.HideView("Message");
    }
}
