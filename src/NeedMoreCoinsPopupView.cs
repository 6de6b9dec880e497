/*
 * A popup with a close button and a get-coins button, each relayed as a parameterless event.
 * Showing and hiding go through the UIContainer when it exists; otherwise the GameObject is
 * toggled.
 */
using System.Collections.Generic;
using MELLENIA.GUI;
using System;
using UnityEngine;
using UnityEngine.UI;

public class NeedMoreCoinsPopupView : GuiBaseView
{
	private UIButton CloseButton;
	private UIButton GetCoinsButton;

	public event Action EvCloseButtonPressed;
	public event Action EvGetCoinsButtonPressed;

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

		// The element is looked up by this exact string, including its trailing space.
		GetCoinsButton = container.GetElement<UIButton>("BUTTON-GET-COINS ");
		GetCoinsButton.AddListener(() =>
		{
			if (EvGetCoinsButtonPressed != null)
			{
				EvGetCoinsButtonPressed();
			}
		});
	}

	public override void ShowGui(Dictionary<string, object> param = null)
	{
		if(param != null)
		{
			// UpdateGui has an empty body, so param has no visible effect.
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
