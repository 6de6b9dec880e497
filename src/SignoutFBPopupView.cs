/*
 * Yes/no confirmation popup whose two named buttons raise EvYesButtonPressed and
 * EvNoButtonPressed; OnInit must run before the buttons respond.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SignoutFBPopupView : MELLENIA.GUI.GuiBaseView
{
    private UIButton NoButton;
    private UIButton YesButton;
    
    public event Action EvNoButtonPressed;
    public event Action EvYesButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        NoButton = container.GetElement<UIButton>("NO-BUTTON");
        NoButton.AddListener(() =>
        {
            if (EvNoButtonPressed != null)
            {
                EvNoButtonPressed();
            }
        });

        YesButton = container.GetElement<UIButton>("YES-BUTTON");
        YesButton.AddListener(() =>
        {
            if (EvYesButtonPressed != null)
            {
                EvYesButtonPressed();
            }
        });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Uses UnityEngine.Object's boolean conversion, so a missing or destroyed container falls
        // back to toggling the GameObject directly.
        if (container)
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
        if (container)
        {
            container.Hide();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
