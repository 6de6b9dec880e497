/*
 * Shows the challenge banner, handing the parameters to the view only when they include a
 * ChallengesCompleted entry; it handles no events.
 */
using System.Collections.Generic;
using MELLENIA.GUI;

public class ChallengeBannerController : GuiBaseController
{
    public override void OnGuiHidden()
    {
        // Calls this controller's UpdateGui, whose body is empty, so hiding does not change the
        // view.
        UpdateGui(null);
    }
    
    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        if (param == null || !param.ContainsKey("ChallengesCompleted"))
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
