/*
 * Handles the battle tutorial popup. Its buttons can advance the tutorial step, close the popup,
 * open the add-friend screen, or start a social login. A successful login grants a one-time coin
 * reward, starts loading friends and friend requests, advances the tutorial and moves on to the
 * battle carousel.
 */
using System.Collections.Generic;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.SingleAccountLogin;
using MELLENIA.Social;
using MELLENIA.Utils;
using UnityEngine;

public class BattleTutorialMessageController : GuiBaseController
{
    //=============================================================================
    //========================= IMPLEMENTED FROM BASE =============================
    //=============================================================================

    
    public override void OnInit()
    {
    }
    
    /// <summary>
    /// The parameters are ignored; the view refreshes from its own state.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui();
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui(param);
    }
    
    public override void SubscribeViewEvents()
    {
        ((BattleTutorialMessageView) _view).EvSkipButtonPressed += OnSkipButtonPressed;
        ((BattleTutorialMessageView) _view).EvConnectButtonPressed += OnConnectButtonPressed;
        ((BattleTutorialMessageView) _view).EvAddFriendButtonPressed += OnAddFriendButtonPressed;
        ((BattleTutorialMessageView) _view).EvExitButtonPressed += OnExitButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        ((BattleTutorialMessageView) _view).EvSkipButtonPressed -= OnSkipButtonPressed;
        ((BattleTutorialMessageView) _view).EvConnectButtonPressed -= OnConnectButtonPressed;
        ((BattleTutorialMessageView) _view).EvAddFriendButtonPressed -= OnAddFriendButtonPressed;
        ((BattleTutorialMessageView) _view).EvExitButtonPressed -= OnExitButtonPressed;
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }

    public override void OnGuiHidden()
    {
        
    }

    private void OnExitButtonPressed()
    {
        GUISystem.Instance.HidePopup("BattleTutorialPopup");
    }

    private void OnConnectButtonPressed()
    {
        // The login result comes back asynchronously in OnFacebookLoginResponse.
        Singleton<SocialProvider>.Instance.FBLogin(OnFacebookLoginResponse);
    }

    private void OnFacebookLoginResponse(IOperationResult<PlayerProfileData> result)
    {
        // On failure only the error is logged; the tutorial step and screen stay as they are.
        if (result.Success == false)
        {
            Debug.LogErrorFormat("Failed to login: {0}", result.ErrorException.Message);
            return;
        }
        
        Debug.Log("Login successful");
        
        // The reward is paid only if the player is logged in and has not been paid before. The
        // flag is set right after the payment, so later logins pay nothing.
        if (Singleton<SocialProvider>.Instance.IsLoggedInFacebook && PlayerProfile.Instance.FacebookLoginRewardReceived == false)
        {
            PlayerProfile.Instance.AdjustCoins(Singleton<AppConstants>.Instance.LoginFacebookReward, "social");
            PlayerProfile.Instance.FacebookLoginRewardReceived = true;
        }
        
        // The three friend loads are started one after another without waiting; the first one's
        // callback only logs.
        ServerConnection.Instance.LoadPlayerFriendsRequest(() => { Debug.Log("loaded friends"); });
        
        Singleton<AccountLogin>.Instance.LoadFriendRequests();
        Singleton<FacebookModule>.Instance.RequestUserFriendList();
        
        ((BattleTutorialMessageView) _view).ChangeTutorialStep();
        
        // The carousel is navigated to before this popup is hidden.
        GUISystem.Instance.NavigateAnim("BattleCarouselView");
        GUISystem.Instance.HidePopup("BattleTutorialPopup");
    }

    private void OnAddFriendButtonPressed()
    {
        // This popup is closed before the add-friend screen opens.
        GUISystem.Instance.HidePopup("BattleTutorialPopup");
        GUISystem.Instance.NavigateAnim("AddFriendPopup");
    }

    /// <summary>
    /// Advances the tutorial step without logging in; the popup stays open.
    /// </summary>
    private void OnSkipButtonPressed()
    {
        ((BattleTutorialMessageView) _view).ChangeTutorialStep();
    }
}
