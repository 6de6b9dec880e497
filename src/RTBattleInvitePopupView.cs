/*
 * Shows a popup inviting the player to a real-time battle, with Accept and Decline buttons that
 * raise the two public events. OnInit looks up the message and buttons by name and must run before
 * ShowGui. ShowGui shows the container and sets the message from the "otherPlayer" parameter,
 * either through localisation or through a fixed English format.
 */
using System;
using MELLENIA;
using MELLENIA.GUI;
using MELLENIA.Utils;
using UnityEngine.UI;

public class RTBattleInvitePopupView : GuiBaseView
{
    private const string InviteMessageFormat = "Request to battle from {0}...";

    private UITextbox textMessage;

    private UIButton buttonAccept;
    private UIButton buttonDecline;

    public event Action EvAcceptButtonPressed;
    public event Action EvDeclineButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        textMessage = container.GetElement<UITextbox>("Message");
        
        buttonAccept = container.GetElement<UIButton>("AcceptButton");
        buttonAccept.AddListener(() =>
        {
            if (EvAcceptButtonPressed != null)
            {
                EvAcceptButtonPressed();
            }
        });
        buttonDecline = container.GetElement<UIButton>("DeclineButton");
        buttonDecline.AddListener(() =>
        {
            if (EvDeclineButtonPressed != null)
            {
                EvDeclineButtonPressed();
            }
        });
    }

    public override void ShowGui(System.Collections.Generic.Dictionary<string, object> param = null)
    {
        // With no container the object is only activated, and the message is left unchanged.
        if (!container)
        {
            gameObject.SetActive(true);
            return;
        }
        container.Show();
        if (param != null)
        {
            if (param.ContainsKey("otherPlayer"))
            {
                if (UnitySingleton<UILocalisation>.Instance.Enabled)
                {
                    // Tokens are reset first so an earlier inviter's name is not carried over;
                    // Localise runs last, after both the token and the key are set.
                    textMessage.ResetLocalisationTokens();
                    textMessage.SetLocalisationToken(UILocalisation.TokenType.FriendName, param["otherPlayer"] as string, false);
                    textMessage.SetLocalisationKey("rtbattleinvitepopup_text");
                    textMessage.Localise();
                }
                else
                {
                    // For "otherPlayer" = "Player1" this gives "Request to battle from
                    // Player1..."; a non-string value becomes null and leaves the name blank.
                    textMessage.SetText(string.Format(InviteMessageFormat, param["otherPlayer"] as string));
                }
            }
        }
    }

    public override void HideGui()
    {
        if (!container)
        {
            gameObject.SetActive(false);
            return;
        }
        container.Hide();
    }

	public override void UpdateGui(System.Collections.Generic.Dictionary<string, object> param = null)
    {
    }
}
