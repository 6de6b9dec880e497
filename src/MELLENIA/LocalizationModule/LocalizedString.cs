/*
 * One serializable key/value pair of a localization table; the parameterless constructor lets
 * serializers create it empty.
 */
using System;

namespace MELLENIA.LocalizationModule
{
    [Serializable]
    public class LocalizedString
    {
        public string key;
        public string value;
        public LocalizedString() { }
        public LocalizedString(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
