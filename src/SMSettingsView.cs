/*
 * Builds a settings screen from named child containers and turns button taps into C# events that a
 * separate controller can subscribe to. OnInit must run first: it resolves each container and
 * button by name, wires the tutorial, terms and back buttons, then fills the language area. That
 * area always gets MaxLanguages instantiated rows, one per known localization and any remaining
 * ones given an empty string. Each row's language event is forwarded through
 * EvLanguageButtonPressed, and showing or hiding only toggles the GameObject.
 */
using System;
using System.Collections.Generic;
using MELLENIA.LocalizationModule;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SMSettingsView : MELLENIA.GUI.GuiBaseView
{
    public UIButton buttonTutorial;
    public UIButton buttonTermsConditions;
    public UIButton buttonBack;

    public UIContainer containerBack;
    public UIContainer containerSound;
    public UIContainer containerTutorial;
    public UIContainer containerTermsConditions;
    public UIContainer containerCredits;
    /// <summary>
    /// Struct held by value in this field, so its members are assigned in place through the field
    /// during OnInit and InitLanguages.
    /// </summary>
    private LanguageList languageItemList;

    /// <summary>
    /// Number of language rows created, whether or not that many localizations exist.
    /// </summary>
    const int MaxLanguages = 6;

    public LanguageListItem LanguageListPrefab;

    private string _currentLanguage;
    
    struct LanguageList
    {
        public UIContainer containerLanguage;
        public UIContainer containerLanguageList;

        public LanguageListItem[] listItems;
    }

    
    public event Action EvButtonTutorialPressed;

    public event Action EvButtonTermsPressed;

    public event Action EvButtonCreditsPressed;

    public event Action EvButtonBackPressed;

    public event Action<string> EvLanguageButtonPressed;
    public SMSettingsView()
    {
    }

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        // The list container is looked up inside the language area, so both must exist under these
        // names for InitLanguages to have a parent for its rows.
        languageItemList.containerLanguage = container.GetContainer("LANGUAGE AREA");
        languageItemList.containerLanguageList = languageItemList.containerLanguage.GetContainer("Languages");

        containerSound = container.GetContainer("SOUND-AREA");
        containerTutorial = container.GetContainer("TUTORIAL");
        containerTermsConditions = container.GetContainer("TERMS-CONDITIONS");
        containerCredits = container.GetContainer("CREDITS");
        containerBack = container.GetContainer("BACK-BUTTON-AREA");

        buttonTutorial = containerTutorial.GetElement<UIButton>("REPLAY-BUTTON");
        buttonTermsConditions = containerTermsConditions.GetElement<UIButton>("TERMS-BUTTON");
        buttonBack = containerBack.GetElement<UIButton>("BACK-BUTTON");

        buttonTutorial.AddListener(OnTutorialButtonTapped);
        buttonTermsConditions.AddListener(OnTermsConditionsButtonTapped);
        buttonBack.AddListener(OnBackButtonTapped);

        InitLanguages();
    }

    /// <summary>
    /// Relays the language string a row reports; nothing is raised when no handler is subscribed.
    /// </summary>
    void OnLanguageButtonPressed(string LanguageStr)
    {
        if (EvLanguageButtonPressed != null)
        {
            EvLanguageButtonPressed(LanguageStr);
        }
    }

    void OnTutorialButtonTapped()
    {
        if (EvButtonTutorialPressed != null)
        {
            EvButtonTutorialPressed();
        }
    }

    void OnTermsConditionsButtonTapped()
    {
        if (EvButtonTermsPressed != null)
        {
            EvButtonTermsPressed();
        }
    }

    void OnCreditsInButtonTapped()
    {
        if (EvButtonCreditsPressed != null)
        {
            EvButtonCreditsPressed();
        }
    }

    void OnBackButtonTapped()
    {
        if (EvButtonBackPressed != null)
        {
            EvButtonBackPressed();
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        gameObject.SetActive(true);
    }

    public override void HideGui()
    {
        gameObject.SetActive(false);
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }
    
    protected void InitLanguages()
    {

        // Rows are created and parented first; the list container is initialised only after all of
        // them sit under it, and only then does each row receive that container in Init.
        languageItemList.listItems = new LanguageListItem[MaxLanguages];

        for (int i = 0; i < MaxLanguages; i++)
        {
            LanguageListItem item = Instantiate(LanguageListPrefab);
            item.transform.parent = languageItemList.containerLanguageList.transform;
            // Setting transform.parent keeps world scale, which can leave an odd local scale under
            // a scaled canvas; resetting it to one keeps each row at prefab size.
            item.transform.localScale = Vector3.one;
            item.EvLanguageButtonPressed += OnLanguageButtonPressed;
            languageItemList.listItems[i] = item;
        }

        languageItemList.containerLanguageList.Initialise();
        for (int i = 0; i < MaxLanguages; i++)
        {
            // With four known localizations, for example, rows 0 to 3 get those names and rows 4
            // and 5 get an empty string.
            if (i < Localization.KnownLocalizations.Count)
            {
                languageItemList.listItems[i].Init(languageItemList.containerLanguageList, Localization.KnownLocalizations[i]);
            }
            else
            {
                languageItemList.listItems[i].Init(languageItemList.containerLanguageList, string.Empty);
            }
        }
    }
    
    protected void LanguagePressed(ProfilePictureItem item)
    {
    }
}
