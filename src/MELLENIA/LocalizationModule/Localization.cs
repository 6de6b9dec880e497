/*
 * Holds the active table of localized strings and answers lookups by key, falling back to the key
 * itself. Init replaces the table from key/value pairs, records the locale key and raises
 * EvLocaleUpdated so listeners refresh their text. UpdateLocalization only validates a requested
 * locale and hands it to the content provider. The class also checks whether a two-letter country
 * code is in a fixed European list.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Utils;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MELLENIA.Cache;

namespace MELLENIA.LocalizationModule
{
    public class Localization : Singleton<Localization>
    {
        private void DumpData(string msg)
        {
            UnityEngine.Debug.Log("[LOCALIZATION] |" + msg);
        }

        /// <summary>
        /// Set by Init; UpdateLocalization compares against it to skip a request for the locale
        /// already in use.
        /// </summary>
        public string currentLocale { get; private set; }
        public const string CurrentLocalizationKey = "1a4adf00451a9375354a25ed782fd81e";

        private const string Tag = "[LOCALIZATION]";

        public event Action EvLocaleUpdated;


        /// <summary>
        /// Locale codes that UpdateLocalization accepts; the comparison is exact and
        /// case-sensitive.
        /// </summary>
        public static List<string> KnownLocalizations = new List<string>() { "en", "fr", "it", "de", "es", "br", "ru", "tr" };

        /// <summary>
        /// Null until the first Init; while it is null, Get returns keys unchanged and Has returns
        /// false.
        /// </summary>
        Dictionary<string, string> _currentLocale;

        string[] europeCountryCodes = new string[] { "AL", "AD", "AM", "AT", "BY", "BE", "BA",
                                                     "BG", "CH", "CY", "CZ", "DE", "DK", "EE",
                                                     "ES", "FO", "FI", "FR", "GB", "GE", "GI",
                                                     "GR", "HU", "HR", "IE", "IS", "IT", "LT",
                                                     "LU", "LV", "MC", "MK", "MT", "NO", "NL",
                                                     "PL", "PT", "RO", "RU", "SE", "SI", "SK",
                                                     "SM", "TR", "UA", "VA"
        };

        public void Init(List<LocalizedString> localizations, string localizationKey)
        {
            currentLocale = localizationKey;

            if (_currentLocale == null)
            {
                _currentLocale = new Dictionary<string, string>();
            }
            else
            {
                _currentLocale.Clear();
            }

            // Duplicate keys in the list are allowed, and the last value wins.
            foreach (var item in localizations)
            {
                if (_currentLocale.ContainsKey(item.key))
                {
                    _currentLocale[item.key] = item.value;
                }
                else
                {
                    _currentLocale.Add(item.key, item.value);
                }
            }

            EvLocaleUpdated?.Invoke();
        }

        public string Get(string key)
        {
            // A null key is treated as empty and surrounding whitespace is ignored, so ' title '
            // finds the entry for 'title'; a miss returns the trimmed key.
            key = key ?? string.Empty;
            key = key.Trim();

            if (_currentLocale == null)
            { 
                return key;
            }

            if (_currentLocale.ContainsKey(key))
            {
                return _currentLocale[key];
            }

            return key;
        }

        public string GetLocaleKeyForPost()
        {
            // Returns a fixed value regardless of currentLocale.
            return "en_US";
        }

        public bool Has(string key)
        {
            key = key.Trim();

            if (_currentLocale == null)
            { 
                return false;
            }

            return _currentLocale.ContainsKey(key);
        }

        public void UpdateLocalization(string key)
        {
            DumpData($"SetLocalization {key}\n Current Key: {currentLocale}");
            // The request is dropped when the key matches the current locale or is not in
            // KnownLocalizations; currentLocale is not changed here.
            if (currentLocale == key)
            {
                DumpData("already setted up :" + key);
                return;
            }

            if (!KnownLocalizations.Exists(k => k.Equals(key)))
            {
                DumpData("unknown language :" + key);
                return;
            }

            MELLENIAContentProvider.Instance.UpdateLocalization(key);
        }

        /// <summary>
        /// Linear, case-sensitive match against upper-case ISO codes, so 'de' returns false while
        /// 'DE' returns true.
        /// </summary>
        public bool IsISOEuropeanCountry(string isoCode)
        {
            for (int i = 0; i < europeCountryCodes.Length; i++)
            {
                if (europeCountryCodes[i] == isoCode)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
