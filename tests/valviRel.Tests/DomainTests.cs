using System;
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

        [Fact]
        public void RendererGreetsByAgeAndFillsTodaysDateInAScheduledTemplate()
        {
            var template = ScheduledMessageTemplate.CreateScheduledMessageTemplate(
                "Review", "Seen on *****TODAYS DATE*****.", MessageTemplateSource.ValviRel, null, 0).Result;

            var adult = MessageRenderer.RenderScheduledMessageTemplate(template,
                new MessageTemplatePatient(45, "Mrs", "Ann", "Smith"), new DateTime(2026, 3, 2));
            Assert.Equal("Dear Mrs Smith,\n\nSeen on 2nd March 2026.", adult);

            var child = MessageRenderer.RenderGreetingForPatient(new MessageTemplatePatient(6, null, "Tom", "Smith"));
            Assert.Equal("Dear parent/guardian of Tom,", child);
        }

        [Fact]
        public void AMissingPatientNameLeavesAPlaceholderSoTheTemplateIsIncomplete()
        {
            var text = LocalMessageTemplate.NoTemplate.Render(new MessageTemplatePatient(20, null, null, null));

            Assert.StartsWith("Hi *****PATIENT NAME*****,", text);
            Assert.False(MessageRenderer.IsTemplateComplete(text));
        }
    }
}
