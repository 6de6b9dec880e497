/*
 * A two-step popup asking whether the saved data belongs to an existing player. ActiveScreen
 * selects the title and message that UpdateGui writes. NO on the default screen moves to a
 * confirmation warning and NO there moves back; YES on the default screen raises
 * EvYesButtonPressed, and YES on the confirmation screen raises EvNoButtonPressed. ShowGui
 * refreshes the text after showing and ignores its parameters.
 */
using MELLENIA;
using UnityEngine.Events;

public class ExistingPlayerPopupView : MELLENIA.GUI.GuiBaseView
{
    private enum Screens
    {
        Default,
        Confirmation
    }

    public event System.Action EvYesButtonPressed;
    public event System.Action EvNoButtonPressed;
    public event System.Action EvNewAccount;
    public event System.Action EvRestoreAccount;
    private UITextbox Title;
    private UITextbox Message;

    private UIButton YesButton;
    private UIButton NoButton;

    /// <summary>
    /// Set to Default in OnInit and not reset by ShowGui or HideGui, so reopening the popup keeps
    /// the last screen.
    /// </summary>
    private Screens ActiveScreen;
    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        Title = container.GetElement<UITextbox>("Title");
        Message = container.GetElement<UITextbox>("Message");
        YesButton = container.GetElement<UIButton>("YesButton");
        YesButton.AddListener(() =>
        {
            if (EvYesButtonPressed != null)
            {
                OnYesButtonPressed();
            }
        });

        NoButton = container.GetElement<UIButton>("NoButton");
        NoButton.AddListener(() =>
        {
            if (EvNoButtonPressed != null)
            {
                OnNoButtonPressed();
            }
        });
        
        ActiveScreen = Screens.Default;
    }

    public override void UpdateGui(System.Collections.Generic.Dictionary<string, object> param = null)
    {
        if (ActiveScreen == Screens.Default)
        {
            // With localisation enabled, the keys are resolved through the title and message
            // textboxes; otherwise built-in English text is written.
            if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                Title.SetLocalisationKey("existingplayerpopup_title");
                Title.Localise();
                Message.SetLocalisationKey("existingplayerpopup_message");
                Message.Localise();
            }
            else
            {
                Title.SetText("Saved Data Found");
                Message.SetText("Are you a existing player?");
            }
        }

        if (ActiveScreen == Screens.Confirmation)
        {
            if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                Title.SetLocalisationKey("existingplayerpopup_title_confirm");
                Title.Localise();
                Message.SetLocalisationKey("existingplayerpopup_message_confirm");
                Message.Localise();
            }
            else
            {
                Title.SetText("Warning!");
                Message.SetText("All saved Data will be erased!\nAre you sure you wish to continue?");
            }
        }
    }

    public override void ShowGui(System.Collections.Generic.Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);

            return;
        }
        container.Show();
        // The text is rebuilt from ActiveScreen every time the popup opens.
        UpdateGui();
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
    /// <summary>
    /// YES on the warning screen accepts that saved data will be erased, so it reports the NO
    /// answer instead.
    /// </summary>
    private void OnYesButtonPressed()
    {
        if (ActiveScreen == Screens.Default)
        {
            EvYesButtonPressed();
        }
        else
        {
            EvNoButtonPressed();
        }
    }
    /// <summary>
    /// Pressing NO raises no event; it only toggles between the two screens and redraws, for
    /// example moving from Default to Confirmation on the first press.
    /// </summary>
    private void OnNoButtonPressed()
    {
        if (ActiveScreen == Screens.Default)
        {
            ActiveScreen = Screens.Confirmation;
        }
        else
        {
            ActiveScreen = Screens.Default;
        }

        UpdateGui();
    }
}
