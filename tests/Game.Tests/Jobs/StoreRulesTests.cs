using System;
using MELLENIA.Cache;
using MELLENIA.Utils;
using Xunit;

namespace Game.Tests.Jobs
{
    // The rules under the store's jobs that the job tests do not pin down, through the game's own classes.
    public class StoreRulesTests
    {
        [Fact]
        public void APackCostsItsDiscountPriceOnlyUntilTheDiscountIsDue()
        {
            var bundle = new MusicBundle { price = 300, discountPrice = 150 };
            bundle.discountDueDate = Converter.SecondsFromDateUnix(DateTime.UtcNow.AddHours(1));
            Assert.Equal(150, bundle.GetCurrentPrice());
            bundle.discountDueDate = Converter.SecondsFromDateUnix(DateTime.UtcNow.AddHours(-1));
            Assert.Equal(300, bundle.GetCurrentPrice());
            bundle = new MusicBundle { price = 300, discountDueDate = Converter.SecondsFromDateUnix(DateTime.UtcNow.AddHours(1)) };
            Assert.Equal(300, bundle.GetCurrentPrice());
        }
    }
}
