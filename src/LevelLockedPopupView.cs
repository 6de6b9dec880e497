/*
 * Popup telling the player which level's stars unlock the chosen level, with a close button.
 * OnInit binds the text box and button and forwards presses through EvBackButtonPressed. ShowGui
 * fills the text from a "Level" parameter before showing the container.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MELLENIA.GUI;
using MELLENIA.Utils;

public class LevelLockedPopupView : GuiBaseView
{
    private const string TextFormat = "Earn 3 Stars in Level {0} to Unlock This Level";
    #region Member Variables

    private UITextbox LevelLockedText;

    private UIButton BackButton;

    #endregion

    #region Public Events

    public event Action EvBackButtonPressed;

    #endregion

    #region Overridden Methods

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        LevelLockedText = container.GetElement<UITextbox>("TEXT");

        BackButton = container.GetElement<UIButton>("CLOSE-BUTTON");
        BackButton.AddListener(() => {
            if (EvBackButtonPressed != null) {
                EvBackButtonPressed();
            }
        });
    }

    /// <summary>
    /// Expects param to hold a string under "Level". With localisation on, that value becomes the
    /// Level token on a cleared token list before the key is localised. Otherwise it is formatted
    /// into TextFormat, so "12" gives "Earn 3 Stars in Level 12 to Unlock This Level".
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (UnitySingleton<UILocalisation>.Instance.Enabled)
        {
            LevelLockedText.ResetLocalisationTokens();
            LevelLockedText.SetLocalisationToken(UILocalisation.TokenType.Level, (string)param["Level"], false);
            LevelLockedText.SetLocalisationKey("levellockedpopup_locked_text");
            LevelLockedText.Localise();
        }
        else
        {
            LevelLockedText.SetText(string.Format(TextFormat, (string)param["Level"]));
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Without parameters the text keeps whatever it showed last time.
        if (param != null) {
            UpdateGui(param);
        }

        // Falls back to toggling the GameObject while the container has not yet been bound by
        // OnInit.
        if (container != null) {
            container.Show();
        }
        else {
            gameObject.SetActive(true);
        }
    }

    public override void HideGui()
    {
        if (container != null) {
            container.Hide();
        }
        else {
            gameObject.SetActive(false);
        }
    }

    #endregion

    private void OnBackButtonPressed()
    {
        if (EvBackButtonPressed != null) {
            EvBackButtonPressed();
        }
    }
}
