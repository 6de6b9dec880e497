/*
 * A popup with a close button and a get-energy button, each relayed as a parameterless event to
 * whoever subscribes. Showing and hiding use the UIContainer when OnInit has set it, and toggle
 * the GameObject otherwise.
 */
using System.Collections.Generic;
using MELLENIA.GUI;
using System;
using UnityEngine;
using UnityEngine.UI;

public class NeedMoreEnergyPopupView : GuiBaseView
{
    private UIButton CloseButton;
    private UIButton GetEnergyButton;

    public event Action EvCloseButtonPressed;
    public event Action EvGetEnergyButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        CloseButton = container.GetElement<UIButton>("CLOSE-BUTTON");
        CloseButton.AddListener(() =>
        {
            if (EvCloseButtonPressed != null)
            {
                EvCloseButtonPressed();
            }
        });

        GetEnergyButton = container.GetElement<UIButton>("BUTTON-GET-ENERGY");
        GetEnergyButton.AddListener(() =>
        {
            if (EvGetEnergyButtonPressed != null)
            {
                EvGetEnergyButtonPressed();
            }
        });
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // The body of UpdateGui is empty, so passing param changes nothing.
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

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }
}
