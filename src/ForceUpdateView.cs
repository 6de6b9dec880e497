/*
 * Shows a prompt with one download button whose presses go to EvDownloadButtonPressed. The view
 * never hides itself in response, and UpdateGui does nothing because its content is fixed in the
 * layout.
 */
using System;
using System.Collections.Generic;
using MELLENIA.GUI;
using UnityEngine;
using UnityEngine.Events;

public class ForceUpdateView : MELLENIA.GUI.GuiBaseView
{
    public event Action EvDownloadButtonPressed;

    private UIButton downloadButton;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        downloadButton = container.GetElement<UIButton>("DownloadButton");
        // The handler is skipped when nothing is subscribed, so a press with no listener has no
        // effect.
        downloadButton.AddListener(() => 
        {
           if(EvDownloadButtonPressed != null)
           {
               EvDownloadButtonPressed();
           }
        });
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
        
    }
}
