/*
 * Backs the profile screen. View buttons lead to navigation, popups, ID sharing, name validation
 * and Facebook login. UpdateGui rebuilds the list of bought, unlockable music bundles together
 * with the player data for the view. One NativeShare instance, created in OnInit, is reused for
 * every share. Facebook login changes reported by the module and a successful login both re-run
 * UpdateGui. The friends and battles buttons show a tutorial popup instead while the battle
 * tutorial counter and the friend count are both low.
 */
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.Social;
using MELLENIA.Utils;
using MELLENIA.PlayerProfile;
using MELLENIA.LocalizationModule;
using MELLENIA.Callbacks;
using MELLENIA.Cache;
using System.Linq;
using MELLENIA.Constants;
using MELLENIA.BackendConnection;
using MELLENIA.SingleAccountLogin;
using UnityEngine;
using System;

public class NewProfileController : GuiBaseController
{
    /// <summary>
    /// Created in OnInit and null until then, so sharing needs OnInit to have run.
    /// </summary>
    private NativeShare NS;
    public NewProfileController()
    {
    }

    public override void OnInit()
    {
        NS = new NativeShare();
    }

    public override void SubscribeViewEvents()
    {
        (_view as NewProfileView).EvFacebookButtonPressed += OnFacebookButtonPressed;

        (_view as NewProfileView).EvBattlesButtonPressed += OnBattlesButtonPressed;
        (_view as NewProfileView).EvFriendsButtonPressed += OnFriendsButtonPressed;
        (_view as NewProfileView).EvAddFriendButtonPressed += OnAddFriendButtonPressed;
        (_view as NewProfileView).EvNameChangeConfirmed += OnNameChangeConfirmed;
        (_view as NewProfileView).EvProfilePicButtonPressed += OnProfilePicPressed;
        (_view as NewProfileView).EvShareIDButtonPressed += OnShareIDButtonPressed;
        (_view as NewProfileView).EvHighestScoreButtonPressed += OnHighestScoreButtonPressed;
        (_view as NewProfileView).EvMyMusicButtonPressed += OnMyMusicPressed;
        (_view as NewProfileView).EvPacksUnlockedButtonPressed += OnPacksUnlockedButtonPressed;
        (_view as NewProfileView).EvPackStatPressed += OnPackStatButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as NewProfileView).EvFacebookButtonPressed -= OnFacebookButtonPressed;

        (_view as NewProfileView).EvBattlesButtonPressed -= OnBattlesButtonPressed;
        (_view as NewProfileView).EvFriendsButtonPressed -= OnFriendsButtonPressed;
        (_view as NewProfileView).EvAddFriendButtonPressed -= OnAddFriendButtonPressed;
        (_view as NewProfileView).EvNameChangeConfirmed -= OnNameChangeConfirmed;
        (_view as NewProfileView).EvProfilePicButtonPressed -= OnProfilePicPressed;
        (_view as NewProfileView).EvShareIDButtonPressed -= OnShareIDButtonPressed;
        (_view as NewProfileView).EvHighestScoreButtonPressed -= OnHighestScoreButtonPressed;
        (_view as NewProfileView).EvMyMusicButtonPressed -= OnMyMusicPressed;
        (_view as NewProfileView).EvPacksUnlockedButtonPressed -= OnPacksUnlockedButtonPressed;
        (_view as NewProfileView).EvPackStatPressed -= OnPackStatButtonPressed;
    }

    public override void SubscribeAppEvents()
    {
        Singleton<FacebookModule>.Instance.EvFacebookLoginChanged += OnFacebookLoginChanged;
    }

    public override void UnsubscribeAppEvents()
    {
        Singleton<FacebookModule>.Instance.EvFacebookLoginChanged -= OnFacebookLoginChanged;
    }
    private void OnFacebookLoginChanged()
    {
        UpdateGui();
    }
    /// <summary>
    /// With UI localisation enabled, the localized share text has its first token replaced by the
    /// player's ID. Otherwise a fixed English text with the ID appended is shared.
    /// </summary>
    private void OnShareIDButtonPressed(string UID)
    {
        Debug.Log("AddFriendPanel - UID Shared");
        if (UnitySingleton<UILocalisation>.Instance.Enabled)
        {
            string text = Singleton<Localization>.Instance.Get("addfriends_share_text");
            text = text.Replace(UILocalisation.Tokens[0], UID);
            NS.SetText(text).Share();
        }
        else
        {
            NS.SetText("I've Beat The Intro! Can you beat me?" + "\nAdd my ID : " + UID).Share();
        }
    }
    private void OnFriendsButtonPressed()
    {
        // The tutorial popup shows only when the stored tutorial counter is below 2 and the player
        // has fewer than two friends. For example, a counter of 1 with 3 friends still navigates.
        if(PlayerPrefs.GetInt("BattleTutComplete", 0) < 2)
        {
            if(MELLENIA.PlayerProfile.PlayerProfile.Instance.Friends.Count < 2)
            {
                GUISystem.Instance.ShowPopup("BattleTutorialPopup", null);
                return;
            }
        }

        Dictionary<string, object> updatedData = new Dictionary<string, object>();
        // Friends and battles open the same carousel screen and differ only in the target index, 0
        // here and 3 for battles.
        updatedData.Add("BattleCarouselTarget", 0);
        GUISystem.Instance.NavigateAnim("BattleCarouselView", updatedData, false, false);
    }

    private void OnBattlesButtonPressed()
    {
        if(PlayerPrefs.GetInt("BattleTutComplete", 0) < 2)
        {
            if(MELLENIA.PlayerProfile.PlayerProfile.Instance.Friends.Count < 2)
            {
                GUISystem.Instance.ShowPopup("BattleTutorialPopup", null);
                return;
            }
        }

        Dictionary<string, object> updatedData = new Dictionary<string, object>();
        updatedData.Add("BattleCarouselTarget", 3);
        GUISystem.Instance.NavigateAnim("BattleCarouselView", updatedData, false, false);
    }

    private void OnProfilePicPressed()
    {
        GUISystem.Instance.ShowPopup("SetProfilePicPopup", null);
    }

    /// <summary>
    /// The raw name is processed before validation, so the validated, displayed and saved name are
    /// all the processed form. On failure the error is logged and shown, and the name is left
    /// unchanged.
    /// </summary>
    private void OnNameChangeConfirmed(string newName)
    {
        newName = DisplayNameValidator.Process(newName);
        DisplayNameValidator.ValidationResult result = DisplayNameValidator.Validate(newName);

        if (result == DisplayNameValidator.ValidationResult.OK)
        {
            (_view as NewProfileView).UpdateName(newName);
            PlayerProfile.Instance.UpdateDisplayName(newName);
        }
        else
        {
            string msg = DisplayNameValidator.GetErrorMessage(result);
            Debug.LogError(msg);
            (_view as NewProfileView).ShowError(msg);
        }
    }

    private void OnFacebookButtonPressed()
    {
        // When Facebook is not both logged in and connected, a login starts. Otherwise the
        // sign-out popup is shown.
        if (!Singleton<SocialProvider>.Instance.IsFacebookLoggedInAndConnected)
        {
            Singleton<SocialProvider>.Instance.FBLogin(OnFacebookLoginResponse);
        }
        else
        {
            GUISystem.Instance.ShowPopup("SignoutFB", null);
        }
    }

    private void OnFacebookLoginResponse(IOperationResult<PlayerProfileData> result)
    {
        // On a failed login the exception message is logged and nothing else changes.
        if (!result.Success)
        {
            Debug.LogErrorFormat("Failed to login: {0}",result.ErrorException.Message);
            return;
        }
        Debug.Log("Login successful");

        // The coin reward is paid at most once: the received flag is set right after the coins are
        // added. The Top view is then refreshed so it shows the new coin balance.
        if (Singleton<SocialProvider>.Instance.IsLoggedInFacebook && !PlayerProfile.Instance.FacebookLoginRewardReceived)
        {
            PlayerProfile.Instance.AdjustCoins(Singleton<AppConstants>.Instance.LoginFacebookReward, "social");
            PlayerProfile.Instance.FacebookLoginRewardReceived = true;
            GUISystem.Instance.UpdateView("Top", null);
        }

        // Friends, friend requests and the Facebook friend list are requested, and UpdateGui runs
        // right after without waiting; the server callback only logs.
        ServerConnection.Instance.LoadPlayerFriendsRequest(() =>
        {
            Debug.Log("loaded friends");
        });
        Singleton<AccountLogin>.Instance.LoadFriendRequests();
        Singleton<FacebookModule>.Instance.RequestUserFriendList();
        UpdateGui();
    }

    private void OnAddFriendButtonPressed()
    {
        GUISystem.Instance.NavigateAnim("AddFriendPopup", null, false, false);
    }

    private void OnPacksUnlockedButtonPressed()
    {
        GUISystem.Instance.NavigateAnim("PackSelect", null, false, false);
    }

    private void OnMyMusicPressed()
    {
        GUISystem.Instance.NavigateAnim("MyMusic", null, false, false);
    }

    private void OnHighestScoreButtonPressed(string BundleID)
    {
        Dictionary<string, object> updatedData = new Dictionary<string, object>();
        updatedData.Add("bundleId", BundleID);
        GUISystem.Instance.NavigateAnim("MyCharts", updatedData, false, false);
    }

    private void OnPackStatButtonPressed(string BundleID)
    {
        Dictionary<string, object> updatedData = new Dictionary<string, object>();
        updatedData.Add("bundleId", BundleID);
        GUISystem.Instance.NavigateAnim("PackStats", updatedData, false, false);
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui();
    }

    public override void OnGuiHidden()
    {
    }
    private void OnMyIDPressed()
    {
        GUISystem.Instance.NavigateAnim("AddFriendPopup", null, false, false);
    }

    /// <summary>
    /// Any incoming param is replaced. A bundle is kept when the profile has a bought entry with
    /// the same id and the bundle can be unlocked. Each kept bundle is then fetched again from the
    /// content provider by id before it goes to the view under "bundles", with the player data
    /// under "playerData".
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        param = new Dictionary<string, object>();

        var bunds = MELLENIAContentProvider.Instance.GetBundlesWithCategories()
                                .FindAll(b => PlayerProfile.Instance.BoughtMusicBundles.Exists(bb => bb.isBought && bb.bundleId == b.bundleId) && b.canBeUnlocked == true);

        List<MusicBundle> bundles = new List<MusicBundle>();

        for (int i = 0; i < bunds.Count(); i++)
        {
            MusicBundle bund = MELLENIAContentProvider.Instance.GetBundle(bunds[i].bundleId);
            bundles.Add(bund);
        }


        param.Add("bundles", bundles);
        param.Add("playerData", PlayerProfile.Instance.GetPlayerData());

        _view.UpdateGui(param);
    }
}
