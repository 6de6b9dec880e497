/*
 * Passes the parameters it is shown with straight to the confirm popup view. Callers that need the
 * answer attach to the view's EvConfirmedAction themselves, as BattleResultsController does.
 */
using System.Collections.Generic;
using MELLENIA.GUI;

public class ConfirmPopupController : GuiBaseController 
{
    public override void OnInit()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui(param);
    }

    public override void OnGuiHidden()
    {
        
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);
    }
    
    public override void SubscribeViewEvents()
    {
    }

    public override void UnsubscribeViewEvents()
    {
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }
}
