/*
 * Confirmation popup for deleting a track from the player's own music list. On yes the view
 * reports the TrackData. The controller removes that track from the profile by its uniqueId and
 * hides the popup. It then sends the same track under the DeletedTrack key to the MyMusic view so
 * that view can update itself. No only hides the popup, and hiding it resets the view with null
 * parameters.
 */
using MELLENIA.GUI;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;

public class DeleteTrackPopupController : GuiBaseController {

    public DeleteTrackPopupController()
    {

    }

    public override void OnGuiHidden()
    {
        UpdateGui(null);
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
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
        (_view as DeleteMusicTrackPopupView).EvYesButtonPressed += OnYesButtonPressed;
        (_view as DeleteMusicTrackPopupView).EvNoButtonPressed += OnNoButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as DeleteMusicTrackPopupView).EvYesButtonPressed -= OnYesButtonPressed;
        (_view as DeleteMusicTrackPopupView).EvNoButtonPressed -= OnNoButtonPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);
    }

    private void OnYesButtonPressed(TrackData trackData)
    {
        PlayerProfile.Instance.RemoveFromMyMusic(trackData.uniqueId);
        GUISystem.Instance.HidePopup(GuiPopup.ConfirmDeleteTrack);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("DeletedTrack", trackData);
        // Only the named view is updated; no navigation happens here.
        GUISystem.Instance.UpdateView(ViewsList.MyMusic, param);
    }

    private void OnNoButtonPressed()
    {
        GUISystem.Instance.HidePopup(GuiPopup.ConfirmDeleteTrack);
    }
}
