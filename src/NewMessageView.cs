/*
 * Shows a modal message with a title, body text and an OK button, filled from a parameter
 * dictionary passed to UpdateGui. OnInit must run first: it finds the child elements by name and
 * wires OK to a static event, so every listener hears the OK press of any instance. Each text is
 * used either as a localisation key with numbered tokens or, when localisation is off, as literal
 * text. The logo and warning containers are toggled against each other.
 */
using System;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.Events;

public class NewMessageView : GuiBaseView
{
    UITextbox Title;
    UITextbox Message;
    UIButton OkButton;

    UIContainer Logo;
    UIContainer Warning;

    /// <summary>
    /// Static, so subscribers receive presses from any instance of this view.
    /// </summary>
    public static event Action EvOkButtonPressed;

    public NewMessageView()
    {
    }

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        Title = container.GetElement<UITextbox>("Title");
        Message = container.GetElement<UITextbox>("Message");
        Logo = container.GetContainer("LogoContainer");
        Warning = container.GetContainer("WarningContainer");
        OkButton = container.GetElement<UIButton>("OK-BUTTON");
        OkButton.AddListener(() =>
        {
            if (EvOkButtonPressed != null)
                EvOkButtonPressed();
        });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Both start hidden, but the Warning check at the end always shows exactly one of the two,
        // so this reset is overridden there.
        Logo.Hide();
        Warning.Hide();

        if (param != null && param.ContainsKey("TitleLocalisationKey"))
        {
            if (UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                Title.ResetLocalisationTokens();
                // Token names are matched by position: the i-th name in MessageTitleTokens fills
                // TokenType i, so the two lists must stay in the same order. A missing key leaves
                // that token unset, since the reset above cleared earlier values.
                for (int i = 0; i < GUIParams.MessageTitleTokens.Length; i++)
                {
                    if (param.ContainsKey(GUIParams.MessageTitleTokens[i]))
                    {
                        Title.SetLocalisationToken((UILocalisation.TokenType)i, param[GUIParams.MessageTitleTokens[i]].ToString(), false);
                    }
                }
                Title.SetLocalisationKey(param["TitleLocalisationKey"].ToString());
                Title.Localise();
            }
            else
            {
                Title.SetText(param["TitleLocalisationKey"].ToString());
            }
        }
        if (param != null && param.ContainsKey("MessageLocalisationKey"))
        {
            if (UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                Message.ResetLocalisationTokens();
                for (int i = 0; i < GUIParams.MessageDescriptionTokens.Length; i++)
                {
                    if (param.ContainsKey(GUIParams.MessageDescriptionTokens[i]))
                    {
                        Message.SetLocalisationToken((UILocalisation.TokenType)i, param[GUIParams.MessageDescriptionTokens[i]].ToString(), false);
                    }
                }
                Message.SetLocalisationKey(param["MessageLocalisationKey"].ToString());
                Message.Localise();
            }
            else
            {
                Message.SetText(param["MessageLocalisationKey"].ToString());
            }
        }
        // A description-only message blanks the title and fills the description tokens, but uses
        // the messageDescOnly value as the key. It runs after the MessageLocalisationKey block, so
        // its key wins if both are given.
        if (param != null && param.ContainsKey("messageDescOnly"))
        {
            Title.SetLocalisationKey(string.Empty);
            Title.SetText(string.Empty);
            Logo.Show();
            if (UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                Message.ResetLocalisationTokens();
                for (int i = 0; i < GUIParams.MessageDescriptionTokens.Length; i++)
                {
                    if (param.ContainsKey(GUIParams.MessageDescriptionTokens[i]))
                    {
                        Message.SetLocalisationToken((UILocalisation.TokenType)i, param[GUIParams.MessageDescriptionTokens[i]].ToString(), false);
                    }
                }
                Message.SetLocalisationKey(param["messageDescOnly"].ToString());
                Message.Localise();
            }
            else
            {
                Message.SetText(param["messageDescOnly"].ToString());
            }
        }

        // Example: a param with a Warning entry, whatever its value, shows the warning and hides
        // the logo. Without that entry the logo shows.
        if (param != null && param.ContainsKey("Warning"))
        {
            Warning.Show();
            Logo.Hide();
        }
        else
        {
            Warning.Hide();
            Logo.Show();
        }

    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Before OnInit has set container, visibility falls back to activating or deactivating the
        // whole GameObject.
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
