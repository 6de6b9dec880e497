/*
 * Confirmation popup for removing a friend. Showing it passes the parameters to the view, and
 * hiding it resets the view with null. The view raises yes with an ID, or no. Yes hides the popup,
 * navigates back from the screen beneath it and then removes that ID from the player's friends; no
 * only hides the popup.
 */
using MELLENIA.GUI;
using System.Collections.Generic;
using MELLENIA.PlayerProfile;

public class DeleteFriendPopupController : GuiBaseController
{
    public DeleteFriendPopupController()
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
        (_view as DeleteFriendPopupView).EvYesButtonPressed += OnYesButtonPressed;
        (_view as DeleteFriendPopupView).EvNoButtonPressed += OnNoButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as DeleteFriendPopupView).EvYesButtonPressed -= OnYesButtonPressed;
        (_view as DeleteFriendPopupView).EvNoButtonPressed -= OnNoButtonPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);
    }

    private void OnYesButtonPressed(string ID)
    {
        // The popup is hidden and navigation happens before the profile change, so the friend is
        // removed after the screen that showed it has been left.
        GUISystem.Instance.HidePopup(GuiPopup.DeleteFriendPopup);
        GUISystem.Instance.NavigateBack();
        PlayerProfile.Instance.RemoveFromFriends(ID);
    }


    private void OnNoButtonPressed()
    {
        GUISystem.Instance.HidePopup(GuiPopup.DeleteFriendPopup);
    }
}
