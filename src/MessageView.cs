using System;
using System.Collections.Generic;
using MELLENIA.GUI;
using UnityEngine;

/// <summary>
/// Popup view that shows one line of already translated text, passed as "message" or
/// "messageDescOnly", with an OK button.
/// </summary>
public class MessageView : GuiBaseView
{
    UITextbox Message;
    UIButton OkButton;

    public event Action EvOkButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        Message = container.GetElement<UITextbox>("Message");
        OkButton = container.GetElement<UIButton>("OK-BUTTON");
        OkButton.AddListener(() =>
        {
            if (EvOkButtonPressed != null)
                EvOkButtonPressed();
        });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param == null)
            return;

        // Callers pass the text already translated, under either name.
        if (param.ContainsKey("message"))
            Message.SetText(param["message"].ToString());
        else if (param.ContainsKey("messageDescOnly"))
            Message.SetText(param["messageDescOnly"].ToString());
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            this.gameObject.SetActive(true);
            return;
        }
        container.Show();
    }

    public override void HideGui()
    {
        if (container == null)
        {
            this.gameObject.SetActive(false);
            return;
        }
        container.Hide();
    }
}
