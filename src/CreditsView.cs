/*
 * Shows a fixed credits screen with no data to update. Opening and closing only drive the
 * container and the base view's default start-up and close-down animations.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreditsView : MELLENIA.GUI.GuiBaseView
{

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
       
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
        DefaultStartUpAnim();
    }

    public override void HideGui()
    {
        DefaultCloseDownAnim();
    }


}
