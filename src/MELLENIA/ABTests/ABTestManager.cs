using System.Collections.Generic;
using MELLENIA.Analytics;
using MELLENIA.Utils;
using UnityEngine;

namespace MELLENIA.ABTests
{
    /// <summary>
    /// The player's A/B test cases: asked from the analytics engagement of each test, kept in
    /// PlayerPrefs, and added to every analytics event. A test with no answer yet is case "a".
    /// </summary>
    public class ABTestManager : Singleton<ABTestManager>
    {
        private const string DefaultCase = "a";
        private const string PrefsPrefix = "abtest_";
        private static readonly string[] TestKeys = { "balanceModel" };

        private readonly Dictionary<string, string> _cases = new Dictionary<string, string>();

        public void Init()
        {
            foreach (var key in TestKeys)
            {
                var stored = PlayerPrefs.GetString(PrefsPrefix + key, string.Empty);
                if (!string.IsNullOrEmpty(stored))
                {
                    _cases[key] = stored;
                }

                if (AnalyticsManager.Instance != null)
                {
                    var testKey = key;
                    AnalyticsManager.Instance.GetABtest(testKey, parameters => OnTestCaseReceived(testKey, parameters));
                }
            }
        }

        public string GetAbTestCase(string key)
        {
            string testCase;
            if (_cases.TryGetValue(key, out testCase))
            {
                return testCase;
            }
            var stored = PlayerPrefs.GetString(PrefsPrefix + key, string.Empty);
            return string.IsNullOrEmpty(stored) ? DefaultCase : stored;
        }

        public void UpdateEventWithParams(Dictionary<string, object> parameters)
        {
            foreach (var testCase in _cases)
            {
                parameters[testCase.Key] = testCase.Value;
            }
        }

        private void OnTestCaseReceived(string key, Dictionary<string, object> parameters)
        {
            object value;
            if (parameters == null || !parameters.TryGetValue(key, out value) || value == null)
            {
                return;
            }
            _cases[key] = value.ToString();
            PlayerPrefs.SetString(PrefsPrefix + key, _cases[key]);
        }
    }
}
