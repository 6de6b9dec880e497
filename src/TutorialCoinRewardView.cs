/*
 * Shows the tutorial's coin reward popup and forwards its OK press through EvOkButtonPressed.
 * OnInit resolves the elements by name. UpdateGui takes no action, so the popup shows whatever
 * text its layout already holds. ShowGui and HideGui toggle the container, or the GameObject when
 * OnInit has not assigned it.
 */
using System;

using System.Collections.Generic;

using MELLENIA.GUI;

using UnityEngine;

using UnityEngine.Events;



public class TutorialCoinRewardView : GuiBaseView

{

    private UITextbox Title;

    private UITextbox Message;

    private UIButton OkButton;



    public event Action EvOkButtonPressed;



    public override void OnInit()

    {

        container = GetComponent<UIContainer>();

        container.Initialise();



        Title = container.GetElement<UITextbox>("Title");

        Message = container.GetElement<UITextbox>("Message");

        OkButton = container.GetElement<UIButton>("OkButton");



        OkButton.AddListener(() =>

        {

            // Checking for subscribers first means a press with no listener is ignored.
            if (EvOkButtonPressed != null)

            {

                EvOkButtonPressed();

            }

        });

    }



    public override void UpdateGui(Dictionary<string, object> param = null)

    {

    }



    public override void ShowGui(Dictionary<string, object> param = null)

    {

        if (container == null)

        {

            gameObject.SetActive(true);

        }

        else

        {

            container.Show();

        }

    }



    public override void HideGui()

    {

        if (container == null)

        {

            gameObject.SetActive(false);

        }

        else

        {

            container.Hide();

        }

    }

}
