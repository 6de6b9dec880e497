/*
 * Confirmation popup for adding a found user as a friend. OnInit finds the title, the picture and
 * two buttons by name in the attached UIContainer. It wires the buttons to EvYesButtonPressed,
 * which carries the stored uid, and to EvNoButtonPressed. UpdateGui should run before a yes press:
 * it takes a FoundFriend under "friend", keeps its uid, sets the title and loads either the avatar
 * or the default picture.
 */
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;

public class AddFriendConfirmationView : MELLENIA.GUI.GuiBaseView
{

    public event System.Action<string> EvYesButtonPressed;
    public event System.Action EvNoButtonPressed;

    const string TextFormat = "Add {0} ?";

    /// <summary>
    /// The yes handler reads this at tap time, so it holds whichever friend UpdateGui set last, or
    /// null if UpdateGui has not set one.
    /// </summary>
    string UserID;

    UITextbox Title;
    UIButton YesButton;
    UIButton NoButton;
    UIImage FriendsProfilePicture;

    #region view implementatios
    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        Title = container.GetElement<UITextbox>("AddFriendText");
        FriendsProfilePicture = container.GetElement<UIImage>("FriendProfilePicture");

        YesButton = container.GetElement<UIButton>("YES-BUTTON");
        YesButton.AddListener(() => 
        {
            if (EvYesButtonPressed != null)
                EvYesButtonPressed(UserID);
        });

        NoButton = container.GetElement<UIButton>("NO-BUTTON");
        NoButton.AddListener(() =>
        {
            if (EvNoButtonPressed != null)
                EvNoButtonPressed();
        });
    }

    public override void UpdateGui( Dictionary<string, object> param = null )
    {
        if (param != null && param.ContainsKey("friend"))
        {
            FoundFriend friend = (FoundFriend)param["friend"];
            UserID = friend.uid;
            
            Title.SetText(string.Format(TextFormat, friend.displayName.ToString()));
            // A remote icon is requested only for a non-empty avatar that differs from the default
            // picture's name; for example, an avatar equal to that name shows the default sprite
            // with no load at all.
            if (friend.avatar != null && friend.avatar != string.Empty && friend.avatar != GUILinks.Instance.DefaultProfilePicture.name)
            {
                MELLENIAContentProvider.Instance.LoadPlayerIcon(friend.GetPlayerData(), FriendsProfilePicture.SetImageCallback);
            }
            else
            {
                FriendsProfilePicture.SetImage(GUILinks.Instance.DefaultProfilePicture);
            }
        }
    }

    public override void ShowGui( Dictionary<string, object> param = null )
    {
        if (container)
        {
            container.Show();
            return;
        }

        gameObject.SetActive(true);
    }

    public override void HideGui()
    {
        if (container)
        {
            container.Hide();
            return;
        }

        gameObject.SetActive(false);
    }
    #endregion
}
