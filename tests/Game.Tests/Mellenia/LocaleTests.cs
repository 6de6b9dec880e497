using System;
using System.Globalization;
using System.IO;
using MELLENIA.Cache;
using UnityEngine;
using Xunit;

namespace Game.Tests.Mellenia
{
    // The locale the game starts in (MELLENIAContentProvider.GetLocalizationKey): the stored choice, else the device's
    // language, and "en" for anything outside the eight known locales.
    public class LocaleTests : IDisposable
    {
        /// <summary>
        /// The PlayerPrefs key that holds the stored locale choice.
        /// </summary>
        const string LocaleKey = "1a4adf00451a9375354a25ed782fd81e";
        readonly string dir = Path.Combine(Path.GetTempPath(), "game-tests", "locale-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved at construction so Dispose can put back the UI culture that Locale changes.
        /// </summary>
        readonly CultureInfo culture = CultureInfo.CurrentUICulture;

        public LocaleTests()
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
            EngineHost.Reset();
        }

        public void Dispose()
        {
            CultureInfo.CurrentUICulture = culture;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            // An IOException while cleaning up is ignored, so it cannot fail the test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        static string Locale(string device, string stored)
        {
            CultureInfo.CurrentUICulture = new CultureInfo(device);
            // A null stored value removes the key, so the device culture decides.
            if (stored == null) PlayerPrefs.DeleteKey(LocaleKey); else PlayerPrefs.SetString(LocaleKey, stored);
            return MELLENIAContentProvider.Instance.GetLocalizationKey();
        }

        [Fact]
        public void StoredChoiceThenDeviceLanguageThenEnglish()
        {
            Assert.Equal("fr", Locale("de-DE", "fr"));
            Assert.Equal("de", Locale("de-DE", null));
            Assert.Equal("tr", Locale("tr-TR", null));
            // Japanese is outside the known locales, so the result is en.
            Assert.Equal("en", Locale("ja-JP", null));
            // An unknown stored code gives en, not the device's de.
            Assert.Equal("en", Locale("de-DE", "xx"));
        }
    }
}
