/*
 * Controls the popup named NoEnergy: showing it forwards the caller's parameters to the view and
 * records a not_enough_energy analytics event. Its buttons either close it or close it and open
 * StoreView.
 */
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Analytics;

public class NeedMoreEnergyPopupController : GuiBaseController
{
    public NeedMoreEnergyPopupController() { }

    public override void OnInit() { }

    public override void OnGuiHidden()
    {
        // UpdateGui has no body, so hiding the popup changes nothing.
        UpdateGui();
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);

        // The event is recorded on every show, after the view update, whatever parameters were
        // passed.
        AnalyticsManager.Instance.TrackEvent(EventsList.not_enough_energy);
    }

    public override void UpdateGui(Dictionary<string, object> param = null) {
    }

    public override void SubscribeAppEvents() {
    }

    public override void UnsubscribeAppEvents() {
    }

    public override void SubscribeViewEvents() {
        (_view as NeedMoreEnergyPopupView).EvCloseButtonPressed += OnCloseButtonPressed;
        (_view as NeedMoreEnergyPopupView).EvGetEnergyButtonPressed += OnGetEvergyButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as NeedMoreEnergyPopupView).EvCloseButtonPressed -= OnCloseButtonPressed;
        (_view as NeedMoreEnergyPopupView).EvGetEnergyButtonPressed -= OnGetEvergyButtonPressed;
    }

    private void OnCloseButtonPressed()
    {
        GUISystem.Instance.HidePopup("NoEnergy");
    }

    private void OnGetEvergyButtonPressed()
    {
        GUISystem.Instance.HidePopup("NoEnergy");
        GUISystem.Instance.NavigateAnim("StoreView");
    }
}
