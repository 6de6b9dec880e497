/*
 * A debug view with one button that forwards presses to EvLanguageSwitchButtonPressed and shows
 * the current language token as its label. It switches nothing itself: the owner handles the event
 * and sends the new token back through UpdateGui.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
public class DEBUG_LanguageSwitchView : MELLENIA.GUI.GuiBaseView
{
    public event Action EvLanguageSwitchButtonPressed;

    private UIButton languageSwitchButton;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        languageSwitchButton = container.GetElement<UIButton>("LanguageSwitchButton");
        languageSwitchButton.AddListener(OnLanguageSwitchButtonPressed);
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }
        container.Show();
    }

    public override void HideGui()
    {
        if (container == null)
        {
            gameObject.SetActive(false);
            return;
        }

        container.Hide();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("languageToken"))
        {
            // The value must be a non-null string, because ToUpper is called on the result of the
            // as cast. For example, "en" is shown as "EN" under the current culture's casing
            // rules.
            languageSwitchButton.Textbox.SetText((param["languageToken"] as string).ToUpper());
        }
    }

    private void OnLanguageSwitchButtonPressed()
    {
        if (EvLanguageSwitchButtonPressed != null)
        {
            EvLanguageSwitchButtonPressed();
        }
    }
}
