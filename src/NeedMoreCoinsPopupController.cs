/*
 * Controls the popup named NeedMoreCoinsPopup. Showing it passes the caller's parameters straight
 * to the view. Its close button hides it, and its get-coins button hides it and then opens
 * StoreView.
 */
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.GUI;
public class NeedMoreCoinsPopupController : GuiBaseController
{
    #region methods
    public NeedMoreCoinsPopupController() { }

    public override void OnInit() { }

    public override void OnGuiHidden()
    {
        // UpdateGui has no body here, so hiding the popup does not change the view.
        UpdateGui();
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);
    }

    public override void UpdateGui(Dictionary<string, object> param = null) { }
    #endregion
    #region app events
    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }
    #endregion
    #region event subscription
    public override void SubscribeViewEvents()
    {
        (_view as NeedMoreCoinsPopupView).EvCloseButtonPressed += OnCloseButtonPressed;
        (_view as NeedMoreCoinsPopupView).EvGetCoinsButtonPressed += OnGetCoinsButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as NeedMoreCoinsPopupView).EvCloseButtonPressed -= OnCloseButtonPressed;
        (_view as NeedMoreCoinsPopupView).EvGetCoinsButtonPressed -= OnGetCoinsButtonPressed;
    }

    private void OnCloseButtonPressed()
    {
        GUISystem.Instance.HidePopup("NeedMoreCoinsPopup");
    }

    private void OnGetCoinsButtonPressed()
    {
        // Both buttons hide the same popup by name; this one then also moves to the store screen.
        GUISystem.Instance.HidePopup("NeedMoreCoinsPopup");
        GUISystem.Instance.NavigateAnim("StoreView");
    }
    #endregion
}
