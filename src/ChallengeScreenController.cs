/*
 * Shows the challenge screen by passing any non-null parameters straight to the view; it handles
 * no events.
 */
using System.Collections.Generic;
using MELLENIA.GUI;

public class ChallengeScreenController : GuiBaseController
{
    public override void OnGuiHidden()
    {
        
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // With no parameters the view keeps what it displayed last.
        if (param == null)
            return;
        
        _view.UpdateGui(param);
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
    }

    public override void UnsubscribeViewEvents()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }
}
