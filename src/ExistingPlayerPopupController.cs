/*
 * Popup that asks whether to load an existing saved account or create a new one. It reports the
 * answer through a BoolCallback passed when it opens. The callback is read from the show
 * parameters. Both answers hide the popup before calling it, with true for yes and false for no.
 * UpdateGui does nothing, so the popup's content is left to the view.
 */
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using System.Collections.Generic;
using UnityEngine;

public class ExistingPlayerPopupController : GuiBaseController {

    /// <summary>
    /// Reset on every show. It is null when the parameters lack a callback or hold a value of
    /// another type, and then an answer just closes the popup.
    /// </summary>
    private BoolCallback _callback;

    public ExistingPlayerPopupController()
    {

    }

    public override void OnInit()
    {

    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
      
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        Debug.Log("Showing Existing player popup");
        if (param != null)
        {
            if (param.ContainsKey(GUIParams.Callback))
            {
                _callback = param[GUIParams.Callback] as BoolCallback;
            }
            else
            {
                _callback = null;
            }
        }
        else
        {
            _callback = null;
        }
    }

    public override void SubscribeViewEvents()
    {
        (_view as ExistingPlayerPopupView).EvYesButtonPressed += OnYesButtonPressed;
        (_view as ExistingPlayerPopupView).EvNoButtonPressed += OnNoButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as ExistingPlayerPopupView).EvYesButtonPressed -= OnYesButtonPressed;
        (_view as ExistingPlayerPopupView).EvNoButtonPressed -= OnNoButtonPressed;
    }

    public override void SubscribeAppEvents()
    {
        //no data events
    }

    public override void UnsubscribeAppEvents()
    {
        //no data events
    }

    public override void OnGuiHidden()
    {
    }

    private void OnYesButtonPressed()
    {
        Debug.Log("OnLoadFromSavedAcc");
        GUISystem.Instance.HidePopup(GuiPopup.ExistPlayerFound);
        if (_callback != null) _callback(true);
    }

    private void OnNoButtonPressed()
    {
        Debug.Log("OnCreateNewAcc");
        GUISystem.Instance.HidePopup(GuiPopup.ExistPlayerFound);
        if (_callback != null) _callback(false);
    }


}
