/*
 * Shows a popup saying the game is waiting to connect to another player, with a cancel button.
 * ShowGui builds the message from the "otherPlayer" parameter, either through a localisation key
 * with a friend-name token or through the format string below. The cancel button raises
 * EvCancelButtonPressed. UpdateGui has no effect.
 */
using System;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.Utils;
using UnityEngine;


public class RTBattleWaitPopupView : GuiBaseView
{
    private const string WaitingMessageFormat = "Waiting to connect to {0}...";

    public event System.Action EvCancelButtonPressed;

    UITextbox textMessage;
    UIButton buttonCancel;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        textMessage = container.GetElement<UITextbox>("Message");
        buttonCancel = container.GetElement<UIButton>("CancelButton");
        // The subscriber check happens at press time, so handlers added after OnInit are still
        // called.
        buttonCancel.AddListener(() =>
        {
            if(EvCancelButtonPressed != null)
            {
                EvCancelButtonPressed();
            }
        });
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // The bool test uses Unity's object check, so a destroyed container also counts as
        // missing.
        if (!container)
            gameObject.SetActive(true);
        else
        {
            container.Show();
            // Without "otherPlayer", the message keeps whatever text it had before.
            if (param != null && param.ContainsKey("otherPlayer"))
            {
                if( UnitySingleton<UILocalisation>.Instance.Enabled == true )
                {
                    // Tokens are cleared first, so a name from an earlier showing does not carry
                    // over.
                    textMessage.ResetLocalisationTokens();
                    // The as string cast yields null when the value is not a string.
                    textMessage.SetLocalisationToken(UILocalisation.TokenType.FriendName, param["otherPlayer"] as string, false);
                    textMessage.SetLocalisationKey("rtbattlewaitpopup_text" );
                    textMessage.Localise();
                }
                else
                textMessage.SetText(String.Format(WaitingMessageFormat, param["otherPlayer"] as string));
            }
        }
    }

    public override void HideGui()
    {
        if (!container)
            gameObject.SetActive(false);
        else
            container.Hide();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }
}
