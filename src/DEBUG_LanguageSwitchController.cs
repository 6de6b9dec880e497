/*
 * Debug screen that cycles the app through the tokens in Localization.KnownLocalizations, one per
 * button press. Its only state is an index into that list. The button handler advances the index
 * with wrap-around and asks the Localization singleton to switch. The locale-updated event finds
 * the index again from the current locale, so the shown token also follows locale changes made
 * elsewhere. Both paths end in UpdateGui, which sends the token at the index to the view under the
 * languageToken key.
 */
using MELLENIA.GUI;
using System.Collections.Generic;
using MELLENIA.Utils;
using MELLENIA.LocalizationModule;

public class DEBUG_LanguageSwitchController : GuiBaseController
{
    /// <summary>
    /// Position in Localization.KnownLocalizations, starting at 0 on init. The wrap in the button
    /// handler and the search in OnLocaleUpdated keep it in range.
    /// </summary>
    private int currentLocTokenIndex;

    public DEBUG_LanguageSwitchController()
    {
        
    }

    public override void OnInit()
    {
        currentLocTokenIndex = 0;
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui();
    }

    public override void OnGuiHidden()
    {
        
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("languageToken", Localization.KnownLocalizations[currentLocTokenIndex]);
        _view.UpdateGui(data);
    }

    public override void SubscribeViewEvents()
    {
        (_view as DEBUG_LanguageSwitchView).EvLanguageSwitchButtonPressed += OnLanguageSwitchButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as DEBUG_LanguageSwitchView).EvLanguageSwitchButtonPressed -= OnLanguageSwitchButtonPressed;
    }

    private void OnLanguageSwitchButtonPressed()
    {
        // Advance and wrap: with three known locales, index 2 becomes 3, which equals Count, so it
        // resets to 0.
        currentLocTokenIndex++;
        if (currentLocTokenIndex >= Localization.KnownLocalizations.Count)
            currentLocTokenIndex = 0;
        Singleton<Localization>.Instance.UpdateLocalization(Localization.KnownLocalizations[currentLocTokenIndex]);
        UpdateGui();
    }

    public override void SubscribeAppEvents()
    {
        Singleton<Localization>.Instance.EvLocaleUpdated += OnLocaleUpdated;
    }

    public override void UnsubscribeAppEvents()
    {
        Singleton<Localization>.Instance.EvLocaleUpdated -= OnLocaleUpdated;

    }

    private void OnLocaleUpdated()
    {
        for(int i=0; i< Localization.KnownLocalizations.Count; i++)
        {
            // If no known token matches the current locale, the loop ends without a match and the
            // index and view stay as they were.
            if(Singleton<Localization>.Instance.currentLocale == Localization.KnownLocalizations[i])
            {
                currentLocTokenIndex = i;
                UpdateGui();
                break;
            }
        }
    }
}
