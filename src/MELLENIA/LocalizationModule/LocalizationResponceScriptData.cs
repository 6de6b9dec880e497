/*
 * Serializable wrapper holding the list of key/value pairs that Localization.Init loads.
 */
using System;
using System.Collections.Generic;

namespace MELLENIA.LocalizationModule
{
    [Serializable]
    public class LocalizationResponceScriptData
    {
        public List<LocalizedString> localizations;
    }
}
