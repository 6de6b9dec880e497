/*
 * Confirmation popup for signing out of the social login. "No" just hides the "SignoutFB" popup.
 * "Yes" logs out through SocialProvider, refreshes the "NewProfile" view and then hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using MELLENIA.Constants;
using MELLENIA.Social;
using MELLENIA.Cache;
using MELLENIA.SingleAccountLogin;
using MELLENIA.PlayerProfile;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Utils;
using MELLENIA.GUI;

public class SignoutFBPopupController : GuiBaseController
{
    public SignoutFBPopupController()
    {
    }

    public override void OnGuiHidden()
    {
        
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui();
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
        (_view as SignoutFBPopupView).EvNoButtonPressed += OnNoButtonPressed;
        (_view as SignoutFBPopupView).EvYesButtonPressed += OnYesButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as SignoutFBPopupView).EvNoButtonPressed -= OnNoButtonPressed;
        (_view as SignoutFBPopupView).EvYesButtonPressed -= OnYesButtonPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {

    }

    private void OnNoButtonPressed()
    {
        GUISystem.Instance.HidePopup("SignoutFB");
    }
    private void OnYesButtonPressed()
    {
        // Logs out first, so the profile view is refreshed with the signed-out state.
        Singleton<SocialProvider>.Instance.LogoutFacebook();
        GUISystem.Instance.UpdateView("NewProfile");
        GUISystem.Instance.HidePopup("SignoutFB");
    }
}
