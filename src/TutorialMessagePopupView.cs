/*
 * Shows one of two tutorial messages, chosen by which key is present in param, and forwards the OK
 * press as EvOkButtonPressed. It reads the same "Welcome" and "Congrats" keys that TutorialManager
 * puts in the params of its "TutorialMessage" popup. With UI localisation enabled the text comes
 * from localisation keys; otherwise fixed English strings are set. ShowGui and HideGui toggle the
 * container, or the GameObject when OnInit has not assigned it.
 */
using System;

using System.Collections.Generic;

using MELLENIA.GUI;

using MELLENIA.Utils;

using UnityEngine;

using UnityEngine.Events;



public class TutorialMessagePopupView : GuiBaseView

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

            if (EvOkButtonPressed != null)

            {

                EvOkButtonPressed();

            }

        });

    }



    /// <summary>
    /// Only the presence of a key matters; its value is ignored. The two keys are tested
    /// independently, so when both are present the Congrats text is written last and is the one
    /// shown. A null param, or one with neither key, leaves the previous text in place.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)

    {



        if (param != null)

        {

            if (param.ContainsKey("Welcome"))

            {

                if (UnitySingleton<UILocalisation>.Instance.Enabled)

                {

                    Title.SetLocalisationKey("tutorialmessage_howtoplay_title");

                    Title.Localise();

                    Message.SetLocalisationKey("tutorialmessage_howtoplay_message");

                    Message.Localise();

                }

                else

                {

                    Title.SetText("How to Play");

                    Message.SetText("Guess the Song to earn Points!");

                }

            }



            if (param.ContainsKey("Congrats"))

            {

                if (UnitySingleton<UILocalisation>.Instance.Enabled)

                {

                    Title.SetLocalisationKey("tutorialmessage_congrats_title");

                    Title.Localise();

                    Message.SetLocalisationKey("tutorialmessage_congrats_message");

                    Message.Localise();

                }

                else

                {

                    Title.SetText("Congratulations!");

                    Message.SetText("The faster you answer the more points you score");

                }

            }

        }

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
