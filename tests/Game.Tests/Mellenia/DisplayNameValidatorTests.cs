/*
 * Checks which result DisplayNameValidator gives for names that are too short, too long, contain a
 * swear word, or are acceptable. It first loads a one-entry localization that supplies the
 * swearRegex pattern.
 */
using System.Collections.Generic;
using MELLENIA.LocalizationModule;
using Xunit;

namespace Game.Tests.Mellenia
{
    public class DisplayNameValidatorTests
    {
        [Fact]
        public void ValidateChecksLengthsThenTheSwearList()
        {
            // Init must run before Validate so that the swearRegex entry is in place.
            Localization.Instance.Init(new List<LocalizedString> { new LocalizedString("swearRegex", @"\bheck\b") }, "en");

            Assert.Equal(DisplayNameValidator.ValidationResult.TooShort, DisplayNameValidator.Validate("ab"));
            Assert.Equal(DisplayNameValidator.ValidationResult.TooLong, DisplayNameValidator.Validate(new string('a', 17)));
            // Upper-case HECK matches the lower-case pattern, so the swear check ignores case.
            Assert.Equal(DisplayNameValidator.ValidationResult.SwearMatch, DisplayNameValidator.Validate("Oh HECK"));
            Assert.Equal(DisplayNameValidator.ValidationResult.OK, DisplayNameValidator.Validate("Player One"));
        }
    }
}
