/*
 * Shows a yes/no confirmation with a message from the caller and reports the answer through
 * EvConfirmedAction. UpdateGui sets the message, while ShowGui only makes the view visible, so the
 * text has to be pushed through UpdateGui. Either button raises the event with true or false and
 * then hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ConfirmPopupView : MELLENIA.GUI.GuiBaseView
{
    /// <summary>
    /// YES raises this with true and NO with false, in each case before the popup hides.
    /// </summary>
    public event System.Action<bool> EvConfirmedAction;

    private UITextbox textboxConfirm;
    private UIButton buttonYes;
    private UIButton buttonNo;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        textboxConfirm = container.GetElement<UITextbox>("Text");


        buttonYes = container.GetElement<UIButton>("YES-BUTTON");
        buttonNo = container.GetElement<UIButton>("NO-BUTTON");

        buttonYes.AddListener(OnYesButtonPressed);
        buttonNo.AddListener(OnNoButtonPressed);

    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // With no container, the GameObject is toggled instead.
        if (!container)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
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

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("confirmText"))
        {
            // A missing confirmText key leaves the previous text in place, and a value that is not
            // a string becomes null through the as cast.
            string newText = param["confirmText"] as string;
            // With localisation enabled, the value is used as a localisation key rather than as
            // display text, so callers must pass a key in that case.
            if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                textboxConfirm.SetLocalisationKey(newText);
                textboxConfirm.Localise();
            }
            else
            {
                textboxConfirm.SetText(newText);
            }
        }

    }

    private void OnYesButtonPressed()
    {
        if (EvConfirmedAction != null)
        {
            EvConfirmedAction(true);
        }
        HideGui();
    }

    private void OnNoButtonPressed()
    {
        if (EvConfirmedAction != null)
        {
            EvConfirmedAction(false);
        }
        HideGui();
    }
}
