/*
 * Screen with one download button that opens a fixed store page URL through Application.OpenURL;
 * the view receives no data from this controller.
 */
using MELLENIA.GUI;
using System.Collections.Generic;
using UnityEngine;

public class ForceUpdateController : GuiBaseController {

    private string appId;

    public ForceUpdateController()
    {

    }

    public override void OnInit()
    {

    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // Without the AppId key the field keeps whatever an earlier show stored; a value that is
        // not a string makes the cast throw.
        if (param != null && param.ContainsKey(GUIParams.AppId))
        {
            appId = (string)param[GUIParams.AppId];
        }
    }

    public override void OnGuiHidden()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }

    public override void SubscribeViewEvents()
    {
        (_view as ForceUpdateView).EvDownloadButtonPressed += OnDownloadButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as ForceUpdateView).EvDownloadButtonPressed -= OnDownloadButtonPressed;
    }

    private void OnDownloadButtonPressed()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.belbeviomedialtd.beattheintro");
    }

    public override void SubscribeAppEvents()
    {

    }

    public override void UnsubscribeAppEvents()
    {

    }


}
