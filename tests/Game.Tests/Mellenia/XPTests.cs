/*
 * Checks XPManager's level lookup, level-up detection and XP award. Levels loads a five-level
 * table with thresholds 0, 100, 300, 600 and 1000 into the shared instance.
 */
using MELLENIA.PlayerProfile;
using Xunit;

namespace Game.Tests.Mellenia
{
    public class XPTests
    {
        static XPManager Levels()
        {
            var levels = new[] { new PlayerLevelData { level = 0, xp = 0 }, new PlayerLevelData { level = 1, xp = 100 },
                new PlayerLevelData { level = 2, xp = 300 }, new PlayerLevelData { level = 3, xp = 600 }, new PlayerLevelData { level = 4, xp = 1000 } };
            XPManager.Instance.InitPlayerLevels(true, levels);
            return XPManager.Instance;
        }

        [Fact]
        public void LevelIsTheLastThresholdReached()
        {
            var xp = Levels();
            Assert.Equal(0, xp.GetLevel(0));
            Assert.Equal(0, xp.GetLevel(99));
            Assert.Equal(1, xp.GetLevel(100));
            // 450 lies between 300 and 600, so the level is 2.
            Assert.Equal(2, xp.GetLevel(450));
            Assert.Equal(3, xp.GetLevel(600));
            // The XP needed after level 2 is level 3's threshold of 600.
            Assert.Equal(600, xp.GetNextLevelXP(2));
        }

        [Fact]
        public void LevelUpWhenTheAwardReachesTheNextThreshold()
        {
            var xp = Levels();
            // 90 plus 10 reaches 100 exactly, but 90 plus 9 stops at 99.
            Assert.True(xp.CheckIfLeveled(90, 10));
            Assert.False(xp.CheckIfLeveled(90, 9));
            // From 100, another 200 reaches level 2's 300, and 199 falls one short.
            Assert.True(xp.CheckIfLeveled(100, 200));
            Assert.False(xp.CheckIfLeveled(100, 199));
        }

        [Fact]
        public void XPFromScoreStarsAndLevel()
        {
            // floor((score/200 (whole) * 1.3 + stars * 5) * 1, 1.30 or 1.65 by level)
            Assert.Equal(27, XPManager.Instance.GetXPEarned(1050, 3, 2));
            // 1050/200 is 5 whole, and 6.5 + 15 = 21.5, times 1.3 gives 27.95, floored to 27; here
            // 399/200 is 1, and 1.3 + 5 = 6.3, times 1 gives 6.
            Assert.Equal(6, XPManager.Instance.GetXPEarned(399, 1, 1));
            // 1000/200 is 5, and 6.5 + 10 = 16.5, times 1.65 gives 27.225, floored to 27.
            Assert.Equal(27, XPManager.Instance.GetXPEarned(1000, 2, 3));
        }
    }
}
