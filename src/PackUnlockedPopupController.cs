/*
 * Runs the popup that announces a newly unlocked pack and passes the show parameters straight to
 * its view. Closing the popup hides it and refreshes the current screen when that screen is in a
 * fixed list. It then sends the SOTDResults view an "Unlocked" flag and moves the tutorial on when
 * one is active.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.Cache;
using MELLENIA.Utils;
using MELLENIA.GUI;
using MELLENIA.LocalizationModule;

public class PackUnlockedPopupController : GuiBaseController
{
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
        (_view as PackUnlockedPopupView).EvCloseButtonPressed += OnCloseButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as PackUnlockedPopupView).EvCloseButtonPressed -= OnCloseButtonPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // The param goes to the view unchanged, and it can be null.
        _view.UpdateGui(param);
    }

    public override void OnGuiHidden()
    {
        
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui(param);
    }

    private void OnCloseButtonPressed()
    {
        GUISystem.Instance.HidePopup("UnlockedPackPopup");
        // Only one screen id is current, so at most one of these refreshes runs. Unlike the locked
        // popup, this one does not refresh "Top" or "StoreView".
        if (GUISystem.Instance.CurrentScreenId == "Home")
        {
            GUISystem.Instance.UpdateView("Home", null);
        }
        if (GUISystem.Instance.CurrentScreenId == "RTBattleResults")
        {
            GUISystem.Instance.UpdateView("RTBattleResults", null);
        }
        if (GUISystem.Instance.CurrentScreenId == "ResultsAnswers")
        {
            GUISystem.Instance.UpdateView("ResultsAnswers", null);
        }
        if (GUISystem.Instance.CurrentScreenId == "BattleResults")
        {
            GUISystem.Instance.UpdateView("BattleResults", null);
        }

        if (GUISystem.Instance.CurrentScreenId == "PackSelect")
        {
            GUISystem.Instance.UpdateView("PackSelect", null);
        }

    
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("Unlocked", true);

        
        // SOTDResults gets the "Unlocked" flag whichever screen is current.
        GUISystem.Instance.UpdateView("SOTDResults", data);
        
        if(TutorialManager.Instance.IsTutorialActive)
        {
            // During the tutorial the locked popup moves a step forward without showing this
            // popup. When this popup does close in the tutorial, the tutorial moves forward here.
            TutorialManager.Instance.RunNextStep(true);
        }
    }
}
