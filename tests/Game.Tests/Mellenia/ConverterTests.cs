/*
 * Checks that converting a UTC DateTime to Unix seconds gives an exact known value, and that
 * converting those seconds back gives the same DateTime.
 */
using System;
using MELLENIA.Utils;
using Xunit;

namespace Game.Tests.Mellenia
{
    public class ConverterTests
    {
        [Fact]
        public void UnixSecondsRoundTrip()
        {
            var date = new DateTime(2021, 3, 14, 15, 9, 26, DateTimeKind.Utc);

            var seconds = Converter.SecondsFromDateUnix(date);

            Assert.Equal(1615734566, seconds);
            Assert.Equal(date, Converter.DateTimeFormSecondsUnix(seconds));
        }
    }
}
