/*
 * Settings screen controller that only reacts to view buttons. The terms button opens the
 * configured about-game link in the system browser, back defers to the base controller, and the
 * tutorial button shows an offline message popup when the app is not online. No app-level events
 * are subscribed.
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
using MELLENIA.LocalizationModule;

public class SettingsViewController : GuiBaseController
{
    public SettingsViewController()
    {
        
    }

    public override void OnGuiHidden()
    {
       
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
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
        (_view as SMSettingsView).EvButtonTutorialPressed += OnResetTutorial;
        (_view as SMSettingsView).EvButtonTermsPressed += OnAboutGameButton;
		(_view as SMSettingsView).EvButtonBackPressed += OnBackPressed;

    }

    public override void UnsubscribeViewEvents()
    {
        (_view as SMSettingsView).EvButtonTutorialPressed -= OnResetTutorial;
        (_view as SMSettingsView).EvButtonTermsPressed -= OnAboutGameButton;
        (_view as SMSettingsView).EvButtonBackPressed -= OnBackPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);
    }
    private void OnAboutGameButton()
    {
        Application.OpenURL(Singleton<AppConstants>.Instance.AboutGameLink);
    }
    public void OnResetTutorial()
    {
        // Uses the "messageDescOnly" entry, not "message", so the Message popup gets its text
        // under that key.
        if (!Singleton<AppModes>.Instance.IsOnline)
        {
            Dictionary<string, object> messagePopupParams = new Dictionary<string, object>();
            messagePopupParams.Add("messageDescOnly", string.Format(Singleton<Localization>.Instance.Get("youAreOffline")));
            GUISystem.Instance.ShowView("Message", messagePopupParams);
            return;
        }
            
    }

    /// <summary>
    /// No extra behaviour: back navigation is left to the base controller.
    /// </summary>
    public override void OnBackPressed()
    {
        base.OnBackPressed();
    }
}
