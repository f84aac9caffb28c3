using valviRel.Domain;
using Xunit;

namespace valviRel.Tests
{
    public class DomainTests
    {
        [Fact]
        public void LinkLinesShowTheExampleUrlOnlyWhenAskedAndOtherwiseThePlaceholder()
        {
            Assert.StartsWith("https://", LinkLineGenerator.GenerateSelfBookLinkText(useExampleUrl: true));
            Assert.Equal("(link will autogenerate here)", LinkLineGenerator.GenerateVideoConsultLinkText(useExampleUrl: false));
        }

        [Fact]
        public void SmsLengthCountsExtendedCharactersTwiceAndSplitsLongMessagesIntoFragments()
        {
            var gsm = SmsCharacterResult.WithGsmSanitisation("It\u2019s [ok]");
            Assert.False(gsm.UsingUnicode);
            Assert.Equal(11, gsm.CharacterCount);
            Assert.Equal(2, SmsCharacterResult.WithGsmSanitisation(new string('a', 161)).CalculateFragments());
            Assert.Equal(2, SmsCharacterResult.WithGsmSanitisation(new string('\u0416', 71)).CalculateFragments());
        }
    }
}
