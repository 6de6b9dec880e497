/*
 * Binds one language entry in a list to its child container, puts a flag sprite on its button and
 * raises the chosen language title when the button is pressed; entries with an empty title stay
 * hidden.
 */
using System;
using MELLENIA.GUI;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class NewLanguageListItem : MonoBehaviour
{

    UIContainer container;
    UIButton languageButton;
    public Sprite[] Flags;

    public event Action<string> EvLanguageButtonPressed;

    public void Init(UIContainer listContainer, string LanguageTitleStr, int index)
    {
        container = listContainer.GetContainer(this.name);
        languageButton = container.GetElement<UIButton>("Flag");

        // An empty title marks an unused slot, which gets no flag and no listener and is hidden.
        // Otherwise Flags[index] must exist.
        if(LanguageTitleStr.Length > 0)
        {
            //Set the Flag Here.

            languageButton.Image.SetImage(Flags[index]);

            languageButton.AddListener(() =>
            {
                if (EvLanguageButtonPressed != null)
                {
                    EvLanguageButtonPressed(LanguageTitleStr);
                }
            });
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }

}
