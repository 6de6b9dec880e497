using MELLENIA.Cache;
using Xunit;

namespace Game.Tests.Mellenia
{
    // The stars a solo round earns (scoring and combos are checked on a played round: Jobs/SoloTests).
    public class ScoringTests
    {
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
