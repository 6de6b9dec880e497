/*
 * Asks whether to remove a friend, showing the friend's display name and profile picture, and
 * reports the answer through two events. UpdateGui stores the friend's user ID from the playerData
 * entry, and YES later sends that stored ID, so the most recent update decides which friend is
 * named. ShowGui applies any parameters it is given before showing the container, or falls back to
 * activating the GameObject.
 */
using UnityEngine.Events;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA;

public class DeleteFriendPopupView : MELLENIA.GUI.GuiBaseView
{
    public event System.Action<string> EvYesButtonPressed;
    public event System.Action EvNoButtonPressed;

    private UIImage FriendsProfilePicture;
    private UITextbox DeleteText;
    private const string DeleteTextFormat = "{0}";

    private string UserID;

    private UIButton YesButton;
    private UIButton NoButton;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        YesButton = container.GetElement<UIButton>("YES-BUTTON");
        YesButton.AddListener(() =>
        {
            if (EvYesButtonPressed != null)
            {
                // Sends the ID from the last UpdateGui, or null if no playerData has arrived yet.
                EvYesButtonPressed(UserID);
            }
        });
        NoButton = container.GetElement<UIButton>("NO-BUTTON");
        NoButton.AddListener(() =>
        {
            if (EvNoButtonPressed != null)
            {
                EvNoButtonPressed();
            }
        });

        DeleteText = container.GetElement<UITextbox>("DeleteFriendText");
        FriendsProfilePicture = container.GetElement<UIImage>("FriendProfilePicture");
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("playerData"))
        {
            // This is a direct cast, so a value of another type throws InvalidCastException rather
            // than being skipped.
            ClientData data = (ClientData)param["playerData"];
            UserID = data.UserId;
                DeleteText.SetText(data.DisplayName);
            // A remote icon is loaded only when the picture name is non-null, non-empty and
            // different from the default sprite's name. Otherwise the default sprite is set
            // immediately, while a loaded image arrives later through SetImageCallback.
            if (data.ProfilePicture != null && data.ProfilePicture != string.Empty && data.ProfilePicture != MELLENIA.Utils.UnitySingleton<GUILinks>.Instance.DefaultProfilePicture.name)
            {
                MELLENIAContentProvider.Instance.LoadPlayerIcon(data.GetPlayerData(), FriendsProfilePicture.SetImageCallback);
            }
            else
            {
                FriendsProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);
            }
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // With null parameters, the text, picture and stored ID from the previous update stay as
        // they were.
        if (param != null)
        {
            UpdateGui(param);
        }
        if (container != null)
        {
            container.Show();
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public override void HideGui()
    {
        if (container != null)
        {
            container.Hide();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
