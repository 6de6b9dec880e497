/*
 * Passes string reads and writes straight to Unity PlayerPrefs.
 */
using UnityEngine;

namespace WelsaNix.ApplicationUtils
{
    /// <summary>
    /// The application's preferences, kept in PlayerPrefs.
    /// </summary>
    public static class AppPlayerPrefs
    {
        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        /// <summary>
        /// Returns defaultValue when no string is stored under key.
        /// </summary>
        public static string GetString(string key, string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }
    }
}
