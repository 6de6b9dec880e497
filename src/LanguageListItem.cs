/*
 * Sets up one entry of a language list by finding its own container and button inside a parent
 * list container. When given a non-empty title, it shows itself and reports that title through
 * EvLanguageButtonPressed on each press.
 */
using UnityEngine;
using System;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using DG.Tweening;
using MELLENIA.Utils;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using UnityEngine.UI;

public class LanguageListItem : MonoBehaviour
{
	#region Member Variables

	private UIContainer container;

    private UIButton languageButton;

    private string Text;

	#endregion

	#region Public Events

	public event Action<string> EvLanguageButtonPressed;

	#endregion

	#region Overridden Methods

	public void Init(UIContainer listContainer,string LanguageTitleStr)
	{
		// The child container is looked up by this GameObject's name, so the object's name has to
		// match its container's.
		container = listContainer.GetContainer(name);
		languageButton = container.GetElement<UIButton>("LANGUAGE-BUTTON-PREFAB");
        // An empty title hides the entry without attaching a press listener.
        if (LanguageTitleStr.Length > 0)
        { 
            Texture2D LangButtonTexture = UnitySingleton<GUILinks>.Instance.GetTexture2D(LanguageTitleStr);
            Text = LanguageTitleStr;

            languageButton.AddListener(() => {
                if (EvLanguageButtonPressed != null) {
                    EvLanguageButtonPressed(Text);
                }
            });

            Show();
        }
        else
        {
            Hide();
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

	#endregion
}
