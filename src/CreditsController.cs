/*
 * Controls the credits screen; every override is empty, so the view is shown and hidden without
 * any controller logic.
 */
using System.Collections.Generic;
using MELLENIA.GUI;

public class CreditsController : GuiBaseController
{
    public override void OnInit()
    {
    }
    
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        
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

    public override void OnGuiHidden()
    {
        
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        
    }
}
