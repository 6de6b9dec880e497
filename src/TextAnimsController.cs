/*
 * Passes display parameters straight to the text animation view, both when shown and on direct
 * UpdateGui calls, and handles no app or view events.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.GUI;

public class TextAnimsController : GuiBaseController {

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

    /// <summary>
    /// Forwards the param dictionary unchanged, even when it is null, without reading it.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        (_view as TextAnimsView).UpdateGui(param);
    }

    #region AppEvents

    // Subscribe to Application events
    public override void SubscribeAppEvents()
    {

    }

    public override void SubscribeViewEvents()
    {

    }

    // Unsubscribe from Application events
    public override void UnsubscribeAppEvents() {
    }

    public override void UnsubscribeViewEvents()
    {

    }

    #endregion
}
