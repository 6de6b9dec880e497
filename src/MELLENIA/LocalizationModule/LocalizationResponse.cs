/*
 * Serializable payload pairing the localized strings with the locale key they belong to.
 */
using System;

namespace MELLENIA.LocalizationModule
{
    [Serializable]
    public class LocalizationResponse
    {
        public LocalizationResponceScriptData scriptData;
        public string localizationKey;
    }
}
