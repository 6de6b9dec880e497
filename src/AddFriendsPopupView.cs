/*
 * Drives the add-friends popup. OnInit binds the named UI elements once, and each UpdateGui
 * refreshes the player's own ID, display name and picture. Button presses are not handled here but
 * forwarded as events, carrying either the trimmed search text or the logged-in user name, for a
 * listener to act on. The listener reports back through ShowPlayerNotFound, ShowPlayerAdded or an
 * UpdateGui call whose parameters contain "Success". Both notices are banners that hide again
 * three seconds after they appear.
 */
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.SingleAccountLogin;
using MELLENIA.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AddFriendsPopupView : GuiBaseView
{
    /// <summary>
    /// Fallback ID label used only when localisation is off; a user name of "12345" becomes "My ID
    /// : 12345".
    /// </summary>
    private const string IDFormat = "My ID : {0}";

    UIImage PlayerNotFound;
    UIImage playerAdded;
    UIImage profilePic;

    UIContainer AddFriendsPanel;
    UIContainer MyProfilePanel;

    UITextbox InputField;
    UITextbox Username;
    UITextbox userID;

    UIButton CopyUID;
    UIButton ShareUID;
    UIButton SearchButton;

    public event System.Action<string> EvCopyUIDButtonPressed;
    public event System.Action<string> EvShareUIDButtonPressed;
    public event System.Action<string> EvSearchButtonPressed;

    public override void OnInit()
    {
        // Every lookup below depends on these exact child names in the hierarchy, so renaming a
        // child object means changing the matching string here.
        container = GetComponent<UIContainer>();
        container.Initialise();

        AddFriendsPanel = container.GetContainer("AddFriendsPanel");

        InputField = AddFriendsPanel.GetElement<UITextbox>("TextMeshPro - InputField");

        // Both banners start hidden and are found on the root container, not inside
        // AddFriendsPanel.
        PlayerNotFound = container.GetElement<UIImage>("PlayerNotFoundPanel");
        PlayerNotFound.Hide();

        playerAdded = container.GetElement<UIImage>("RequestSent");
        playerAdded.Hide();

        SearchButton = AddFriendsPanel.GetElement<UIButton>("SEARCH-BUTTON");
        SearchButton.AddListener(OnSearch);

        MyProfilePanel = container.GetContainer("MyProfile");

        profilePic = MyProfilePanel.GetElement<UIImage>("PlayerProfileImage");

        userID = MyProfilePanel.GetElement<UITextbox>("Text-UserID");

        Username = MyProfilePanel.GetElement<UITextbox>("Text-Username");

        CopyUID = MyProfilePanel.GetElement<UIButton>("CopyUID");
        // Copy and share both send the account user name, which is the value shown as the ID, not
        // the display name.
        CopyUID.AddListener(() => { if (EvCopyUIDButtonPressed != null) EvCopyUIDButtonPressed(AccountLogin.Instance.UserName); });

        ShareUID = MyProfilePanel.GetElement<UIButton>("ShareUID");
        ShareUID.AddListener(() => { if (EvShareUIDButtonPressed != null) EvShareUIDButtonPressed(AccountLogin.Instance.UserName); });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Reset player not found notification
        PlayerNotFound.Hide();

        // Reset the user input field
        InputField.SetInputText("");

        // Only the key's presence matters; its value is never read.
        if(param != null && param.ContainsKey("Success"))
        {
            ShowPlayerAdded();
        }

        Debug.Log("AddFriends - Setting Data");

        // The localised path clears and re-sets the ID token and key on each refresh, so the label
        // follows the current account name.
        if (UnitySingleton<UILocalisation>.Instance.Enabled)
        {
            userID.ResetLocalisationTokens();
            userID.SetLocalisationToken(UILocalisation.TokenType.PlayerID, AccountLogin.Instance.UserName);
            userID.SetLocalisationKey("addfriends_my_id");
            userID.Localise();
        }
        else
        {
            userID.SetText(string.Format(IDFormat, AccountLogin.Instance.UserName));
        }

        Username.SetText(PlayerProfile.Instance.DisplayName);

        string pic = PlayerProfile.Instance.ProfilePicture;

        // A custom picture is loaded only when one is set and its name differs from the default
        // sprite's name; the loader sets it through the image callback, otherwise the default
        // sprite is set directly.
        if (!string.IsNullOrEmpty(pic) && pic != GUILinks.Instance.DefaultProfilePicture.name) 
        {
            MELLENIAContentProvider.Instance.LoadPlayerIcon(PlayerProfile.Instance.GetPlayerData(), profilePic.SetImageCallback);
        }
        else
        {
            profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
        }

        Debug.Log("AddFriends - Data Set");
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Without a container the object is only activated, which skips the banner reset and the
        // opening animation.
        if (container == null)
        {
            gameObject.SetActive(true);
        }
        else
        {
            container.Show();
            PlayerNotFound.Hide();
            playerAdded.Hide();
            DefaultStartUpAnim();
        }
    }

    public override void HideGui()
    {
        DefaultCloseDownAnim();
    }

    void OnSearch()
    {
        // Whitespace is trimmed before sending, so "  abc " is sent as "abc"; an entry of only
        // spaces is still sent, as an empty string.
        if(InputField.InputText != null && EvSearchButtonPressed != null)
        {
            EvSearchButtonPressed(InputField.InputText.Trim());
        }
    }

    public void ShowPlayerNotFound()
    {
        StartCoroutine(ShowPlayerNotFoundRoutine());
    }

    IEnumerator ShowPlayerNotFoundRoutine()
    {
        PlayerNotFound.Show();
        // Each call starts its own coroutine, so two calls within three seconds leave two hide
        // timers running.
        yield return new WaitForSeconds(3);
        PlayerNotFound.Hide();
    }

    public void ShowPlayerAdded()
    {
        StartCoroutine(ShowPlayerAddedRoutine());
    }

    IEnumerator ShowPlayerAddedRoutine()
    {
        playerAdded.Show();
        yield return new WaitForSeconds(3);
        playerAdded.Hide();
    }
}
