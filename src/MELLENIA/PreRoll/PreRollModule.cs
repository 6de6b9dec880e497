/*
 * Decides whether pre-roll content for a bundle may be shown, using counters kept in PlayerPrefs
 * for each bundle and tag. Config classes carry a period and a priority; subclasses add a
 * localization key, text or url, and each Validate checks for a negative period and for required
 * content. CanBeShown combines the stored counter with the config period. Callers move the counter
 * with UpdateCounter or SetCounter, so how often a pre-roll shows depends on how often they
 * advance it. A negative stored counter turns the pre-roll off whatever the config says.
 */
using System;
using UnityEngine;

namespace MELLENIA.PreRoll
{
    [Serializable]
    public class PeriodicPreRollInfo
    {
        public int priority;
        public int period;

        /// <summary>
        /// A negative period fails validation. Zero and positive periods both pass, and CanBeShown
        /// treats zero as show once.
        /// </summary>
        public virtual bool Validate()
        {
            if (period < 0) return false;

            return true;
        }
    }

    [Serializable]
    public class PeriodicLocalizedPreRollInfo : PeriodicPreRollInfo
    {
        public string localizationKey;

        public override bool Validate()
        {
            if ((period < 0) || String.IsNullOrEmpty(localizationKey)) return false;
            
            return true;
        }   
    }

    [Serializable]
    public class PeriodicTextPreRollInfo : PeriodicLocalizedPreRollInfo
    {
        public string text;
        
        public override bool Validate()
        {
            // Passes when either the localization key or the literal text is present, so a missing
            // key alone is not fatal here, unlike in the base override.
            if ((period < 0) || (string.IsNullOrEmpty(localizationKey) && string.IsNullOrEmpty(text))) return false;
        
            return true;
        }   
    }

    [Serializable]
    public class PeriodicContentPreRollInfo : PeriodicLocalizedPreRollInfo
    {
        public string url;
        
        public override bool Validate()
        {
            // Same rule as for text, with url as the alternative to a localization key.
            if ((period < 0) || (string.IsNullOrEmpty(localizationKey) && string.IsNullOrEmpty(url))) return false;
        
            return true;
        }   
    }

    [Serializable]
    public class PreRollInfo
    {
        public PeriodicTextPreRollInfo text;
        public PeriodicContentPreRollInfo image;
        public PeriodicContentPreRollInfo video;
    }

    public static class PreRollModule
    {
        public const string TextPrerollTag = "text";
        public const string ImagePrerollTag = "image";
        public const string VideoPrerollTag = "video";
        
        /// <summary>
        /// Does not call Validate; only the period and the stored counter decide.
        /// </summary>
        public static bool CanBeShown(string bundleId, string prerollTag, PeriodicPreRollInfo preroll)
        {
            var key = GetPrerollKey(bundleId, prerollTag);

            var counter = GetCounterInternal(key);
            if (counter < 0)
            {
                Debug.LogFormat("Pre-Roll: \"{0}\" disabled by the counter: counter={1}", key, counter);
                return false;
            }
            
            if (preroll.period < 0)
            {
                Debug.LogFormat("Pre-Roll: \"{0}\" disabled from the config: period={1}", key, preroll.period);
                return false;
            }

            if (preroll.period == 0)
            {
                Debug.LogFormat("Pre-Roll: \"{0}\" shown one time only: period={1}, counter={2}", key, preroll.period, counter);
                // With period 0 only an untouched counter of 0 passes, so the pre-roll shows once
                // and never again after the counter moves.
                return counter == 0;
            }
            
            // Shows on counters that are multiples of the period: with period 3, counters 0, 3 and
            // 6 pass, while 1, 2, 4 and 5 do not.
            return (counter % preroll.period == 0);
        }

        static int GetCounterInternal(string key)
        {
            // A missing key reads as 0, so a pre-roll that has never been counted is treated as
            // due.
            return PlayerPrefs.GetInt(key, 0);
        }

        private static void SetCounterInternal(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        static string GetPrerollKey(string bundleId, string prerollTag)
        {
            // The key joins bundle and tag, e.g. bundle b1 with tag video gives
            // __preroll/b1/video, so each pair keeps its own counter.
            return string.Format("__preroll/{0}/{1}", bundleId, prerollTag);
        }

        public static int GetCounter(string bundleId, string prerollTag)
        {
            var key = GetPrerollKey(bundleId, prerollTag);
            return GetCounterInternal(key);
        }

        public static void SetCounter(string bundleId, string prerollTag, int value)
        {
            var key = GetPrerollKey(bundleId, prerollTag);
            SetCounterInternal(key, value);
        }

        public static int UpdateCounter(string bundleId, string prerollTag, int delta)
        {
            var key = GetPrerollKey(bundleId, prerollTag);
            var counter = GetCounterInternal(key);
            // Reads, adds and writes back to PlayerPrefs. A negative delta can drive the counter
            // below zero, which CanBeShown then treats as disabled.
            var result = counter + delta;
            SetCounterInternal(key, result);
            return result;
        }
    }
}
