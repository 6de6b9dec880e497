using MELLENIA.Analytics;
using MELLENIA.Cache;
using MELLENIA.Constants;
using UnityEngine;
using Xunit;

namespace Game.Tests.Mellenia
{
    // The rules a solo round rests on, through the game's own classes, with AppConstants' own defaults (right streak
    // of 3 adds 1%, fast streak of 3 answers within 2 s adds 2%), set again in case another test loaded the settings.
    public class ScoringTests
    {
        static ComboController Combo()
        {
            if (AnalyticsManager.Instance == null)
                new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>().deltaDNAAnalytics = AnalyticsManager.Instance.gameObject.AddComponent<DeltaDNAAnalytics>();
            var constants = MELLENIA.Utils.Singleton<AppConstants>.Instance;
            constants.ComboRightMinCount = 3;
            constants.ComboRightFactor = 0.01f;
            constants.ComboFastMinCount = 3;
            constants.ComboFastFactor = 0.02f;
            constants.ComboFastAnswerTime = 2;
            return new ComboController(1);
        }

        [Fact]
        public void StreakBonusesArePaidFromTheThirdRightAnswerAndLostOnAWrongOne()
        {
            var combo = Combo();
            Assert.Equal(100, combo.CheckPoints(true, 1f, 100));
            Assert.Equal(100, combo.CheckPoints(true, 1f, 100));
            Assert.Equal(109, combo.CheckPoints(true, 1f, 100)); // banked 3 x 1 (right) + 3 x 2 (fast)
            Assert.Equal(202, combo.CheckPoints(true, 5f, 200)); // still a right streak (+2); too slow ends the fast one
            combo.CheckPoints(false, 1f, 100);
            Assert.Equal(0, combo.RowLength);
            Assert.Equal(100, combo.CheckPoints(true, 1f, 100)); // the streak starts again
            Assert.Equal(1, combo.RightComboCount);
            Assert.Equal(1, combo.FastComboCount);
        }

        [Fact]
        public void StarsFromTheLevelsThresholds()
        {
            var bundle = new MusicBundle { level2 = new MusicBundleLevel { starValue1 = 150, starValue2 = 275, starValue3 = 400 } };
            Assert.Equal(0, bundle.CalculateStarsForDiscs(149, 2));
            Assert.Equal(1, bundle.CalculateStarsForDiscs(150, 2));
            Assert.Equal(2, bundle.CalculateStarsForDiscs(399, 2));
            Assert.Equal(3, bundle.CalculateStarsForDiscs(400, 2));
        }
    }
}
