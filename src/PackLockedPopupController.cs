/*
 * Handles the popup offered for a locked music pack. Yes asks the profile to buy the bundle that
 * the view passes. If the purchase succeeds, it refreshes the top bar and the current screen when
 * that screen is in a fixed list, records the bundle as last bought, and closes this popup. It
 * then either moves the tutorial on or opens the unlocked-pack popup for that bundle. No only
 * closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.Cache;
using MELLENIA.Utils;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;

public class PackLockedPopupController : GuiBaseController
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
        (_view as PackLockedPopupView).EvYesButtonPressed += OnYesButtonPressed;
        (_view as PackLockedPopupView).EvNoButtonPressed += OnNoButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as PackLockedPopupView).EvYesButtonPressed -= OnYesButtonPressed;
        (_view as PackLockedPopupView).EvNoButtonPressed -= OnNoButtonPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }

    public override void OnGuiHidden()
    {
        // This calls this controller's own UpdateGui, which is empty, so hiding the popup changes
        // nothing.
        UpdateGui();
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // The show parameters, such as the "bundle" key that the pack select screen sends, go to
        // the view unchanged.
        _view.UpdateGui(param);
    }

    private void OnYesButtonPressed(MusicBundle bundle)
    {
        // If the purchase fails, the method logs and returns. The popup stays open and no screen
        // is refreshed.
        if (!PlayerProfile.Instance.BuyBundle(bundle, false))
        {
            Debug.LogErrorFormat("ERROR: Could not buy bundle '{0}'", bundle.Name);
            return;
        }

        Debug.LogFormat("Bought bundle '{0}'", bundle.Name);

        UpdateGui();
        GUISystem.Instance.UpdateView("Top");
        // Each check reads the same single CurrentScreenId, so at most one of these screens is
        // refreshed besides "Top".
        if (GUISystem.Instance.CurrentScreenId == "Home")
        {
            GUISystem.Instance.UpdateView("Home");
        }
        if (GUISystem.Instance.CurrentScreenId == "RTBattleResults")
        {
            GUISystem.Instance.UpdateView("RTBattleResults");
        }
       if (GUISystem.Instance.CurrentScreenId == "ResultsAnswers")
        {
            GUISystem.Instance.UpdateView("ResultsAnswers");
        }
        if (GUISystem.Instance.CurrentScreenId == "BattleResults")
        {
            GUISystem.Instance.UpdateView("BattleResults");
        }
        if (GUISystem.Instance.CurrentScreenId == "PackSelect")
        {
            GUISystem.Instance.UpdateView("PackSelect");
        }
        if (GUISystem.Instance.CurrentScreenId == "StoreView")
        {
            GUISystem.Instance.UpdateView("StoreView");
        }

        // The last bought id is stored before the popup closes and before any follow-up popup or
        // tutorial step runs.
        PlayerProfile.Instance.SetLastBoughtBundleID(bundle.bundleId);

    GUISystem.Instance.HidePopup("LockedPackPopup");
        // During the tutorial the unlocked-pack popup is hidden instead of shown, and the tutorial
        // step advances right here.
        if (TutorialManager.Instance.IsTutorialActive)
        {
            GUISystem.Instance.HidePopup("UnlockedPackPopup");
            TutorialManager.Instance.RunNextStep(true);
        }
        else
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // The follow-up popup gets the bundle id under "bundle", not the MusicBundle object.
            data.Add("bundle", bundle.bundleId);

            GUISystem.Instance.ShowPopup("UnlockedPackPopup", data);
        }
    }

    private void OnNoButtonPressed()
    {
        GUISystem.Instance.HidePopup("LockedPackPopup");
    }
}
