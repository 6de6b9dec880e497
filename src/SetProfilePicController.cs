/*
 * Handles the profile-picture popup: choosing a picture stores its key on the PlayerProfile,
 * publishes the player's public info, refreshes the "NewProfile" and "Top" views, and closes the
 * popup. Closing without choosing does the same steps but leaves the stored picture as it was.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MELLENIA.Constants;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.SingleAccountLogin;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Utils;
using MELLENIA.GUI;

public class SetProfilePicController : GuiBaseController
{
    private int SelectedItem;
    public SetProfilePicController()
    {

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
        (_view as SetProfilePicView).EvOnPicSelected += OnSetSelected;
        (_view as SetProfilePicView).EvOnCloseButtonPressed += OnSetDefault;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as SetProfilePicView).EvOnPicSelected -= OnSetSelected;
        (_view as SetProfilePicView).EvOnCloseButtonPressed -= OnSetDefault;
    }    
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
           
    }
    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        _view.UpdateGui();
       
    }
    public override void OnGuiHidden()
    {

    }
    private void OnCloseButtonPressed()
    {
        GUISystem.Instance.HidePopup("SetProfilePicPopup");
    }
    private void OnSetDefault()
    {
        Singleton<AccountLogin>.Instance.UpdatePublicPlayerInfo();
        GUISystem.Instance.UpdateView("NewProfile");
        GUISystem.Instance.UpdateView("Top");
        GUISystem.Instance.HidePopup("SetProfilePicPopup");
    }
    private void OnSetSelected(int index)
    {

        // Index 0 picks the "FB" picture key only once FacebookLoginRewardReceived is set, and
        // stores an empty string otherwise.
        if(index == 0)
        {
            if (PlayerProfile.Instance.FacebookLoginRewardReceived)
            {
                PlayerProfile.Instance.SetProfilePicture("FB");
            }
            else
            {
                PlayerProfile.Instance.SetProfilePicture("");
            }
        }
        else
        {
            // Other indexes map straight to a key. Example: index 3 gives "ProfileImage3".
            PlayerProfile.Instance.SetProfilePicture("ProfileImage" + index);
        }

        // The new key is published before the views refresh, so they can show it.
        Singleton<AccountLogin>.Instance.UpdatePublicPlayerInfo();

        GUISystem.Instance.UpdateView("NewProfile");
        GUISystem.Instance.UpdateView("Top");
        GUISystem.Instance.HidePopup("SetProfilePicPopup");
    }
        
}
