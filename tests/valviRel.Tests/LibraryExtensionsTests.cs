using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Valvirel.Library.Extensions.Logging;
using Xunit;

namespace valviRel.Tests
{
    public class LibraryExtensionsTests
    {
        [Fact]
        public void PostCodeIsNormalisedAndBadOneRefusedWithItsShapeOnly()
        {
            Assert.Equal("EH1 1AA", UkPostCodeHelper.NormalizePostCode(" eh11aa ").Result);
            var bad = UkPostCodeHelper.NormalizePostCode("12345X");
            Assert.False(bad.Success);
            Assert.Contains("NNNNNA", bad.Error);
        }

        private class RecordingTracker : IAnalyticsTracker
        {
            public readonly List<(string Name, AnalyticsProperties Properties)> Sent = new();

            public IAnalyticsTracker TrackEvent(string eventNameMajor, string eventNameMinor = null, AnalyticsProperties properties = null)
            {
                Sent.Add((AnalyticsHelpers.BuildEventName(eventNameMajor, eventNameMinor), properties));
                return this;
            }

            public IAnalyticsTracker TrackEvent(IAnalyticsEvent analyticsEvent, AnalyticsProperties properties = null, AnalyticsTrackerScope scope = AnalyticsTrackerScope.All)
            {
                Sent.Add((analyticsEvent.GetName(), properties));
                return this;
            }
        }

        [Fact]
        public void TemplateFilterSendsLegacyEventInItsContextOnlyForSimpleMessageAndTheStructuredEventAlways()
        {
            var recorder = new RecordingTracker();
            var tracker = new AnalyticsTemplateTracker(recorder);

            tracker.TrackAppliedTemplateFilter(AnalyticPropertyValue.AppOrigin.TemplateBrowser, "Clinical", AnalyticPropertyValue.ProductOrigin.SimpleMessage);

            Assert.Equal(2, recorder.Sent.Count);
            var (legacyName, legacy) = recorder.Sent[0];
            Assert.Equal("Templates - User Applied Template Filter", legacyName);
            Assert.Equal("True", legacy.GetPropertyAsString("Templates - From Browser"));
            Assert.Equal("Clinical", legacy.GetPropertyAsString("Templates - Filter Type"));

            var (name, structured) = recorder.Sent[1];
            Assert.Equal("TemplateType Button Click App", name);
            var props = structured.GetPropertiesAsStrings();
            Assert.Equal("3", props["eventVersion"]);
            Assert.Equal("True", props["userIsLoggedIn"]);
            Assert.Equal("Clinical", props["templateType"]);
            Assert.Equal("TemplateBrowser", props["appOrigin"]);

            recorder.Sent.Clear();
            tracker.TrackAppliedTemplateFilter(AnalyticPropertyValue.AppOrigin.Compose, "Clinical", AnalyticPropertyValue.ProductOrigin.Questionnaire);
            Assert.Equal("TemplateType Button Click App", recorder.Sent.Single().Name);
        }

        [Fact]
        public void UkMobileNumbersNormaliseToPlus447AndOthersAreRefused()
        {
            foreach (var raw in new[] { "07123 456789", "+44 (0)7123-456789", "0044 7123456789", "7123456789" })
            {
                Assert.Equal("+447123456789", MobileNumberHelper.SanitiseUkMobileNumber(raw).Result);
            }

            Assert.False(MobileNumberHelper.IsValidUkMobileNumber("02079 460000"));
            Assert.False(MobileNumberHelper.IsValidUkMobileNumber("07123 45678"));
            Assert.Equal("Number contains letters", MobileNumberHelper.SanitiseUkMobileNumber("07123 4567B9").Error);
            Assert.True(MobileNumberHelper.ConsiderEqual("07123456789", "+447123 456789"));
            Assert.False(MobileNumberHelper.ConsiderEqual("0712345678x", "0712345678y"));
        }

        [Fact]
        public void PhoneNumberObfuscationReversesOnlyWithTheSameUser()
        {
            var (ok, code) = PhoneNumberObfuscator.Obfuscate("07123456789", "user-1");
            Assert.True(ok);
            Assert.Equal(22, code.Length);
            Assert.Equal((true, "07123456789"), PhoneNumberObfuscator.DeObfuscate(code, "user-1"));
            Assert.NotEqual("07123456789", PhoneNumberObfuscator.DeObfuscate(code, "user-2").Item2);
            Assert.False(PhoneNumberObfuscator.Obfuscate("0712-345", "user-1").Item1);
        }

        public class Dto
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void JsonRoundTripsIgnoringCaseAndSafeReadsFallBackToTheDefault()
        {
            var json = new Dto { Name = "a", Count = 2 }.SerializeSimple();
            Assert.Equal("{\"Name\":\"a\",\"Count\":2}", json);
            Assert.Equal(3, JSONHelpers.Deserialize<Dto>("{\"name\":\"b\",\"count\":3}").Count);

            var fallback = new Dto();
            Assert.Same(fallback, JSONHelpers.DeserializeSafe("{not json", "test", fallback));
            Assert.True(JSONHelpers.SerializeAreSame(new Dto { Name = "x" }, new Dto { Name = "x" }));
            Assert.False(JSONHelpers.SerializeAreSame(new Dto { Name = "x" }, null));
        }

        [Fact]
        public void HumanDatesNameNearbyDaysThenWeekdaysThenSuffixedDates()
        {
            var today = new DateTime(2024, 3, 20, 9, 0, 0); // a Wednesday
            Assert.Equal("Yesterday", today.AddDays(-1).ToHumanDateFormat(today));
            Assert.Equal("Today", today.Date.AddHours(23).ToHumanDateFormat(today));
            Assert.Equal("Tomorrow", today.AddDays(1).ToHumanDateFormat(today));
            Assert.Equal("Saturday", today.AddDays(3).ToHumanDateFormat(today));
            Assert.Equal("27th-Mar-2024", today.AddDays(7).ToHumanDateFormat(today));
            Assert.Equal("12th-Mar-2024", new DateTime(2024, 3, 12).ToDateWithDaySuffix());
            Assert.Equal("22nd-Mar-2024", new DateTime(2024, 3, 22).ToDateWithDaySuffix());
        }

        [Fact]
        public void AgeCountsOnlyBirthdaysAlreadyReached()
        {
            var dob = new DateTime(1990, 6, 15);
            Assert.Equal(33, dob.GetAgeInYearsAsInt(new DateTime(2024, 6, 14)));
            Assert.Equal(34, dob.GetAgeInYearsAsInt(new DateTime(2024, 6, 15)));
        }

        [Fact]
        public void SeparatedStringsUseTheFinalSeparatorAndDefaultWhenEmpty()
        {
            Assert.Equal("a, b and c", new[] { "a", "b", "c" }.ToSeperatedStringDifferentFinal(", ", " and "));
            Assert.Equal("a, b", new[] { "a", "b" }.ToCommaSeperated());
            Assert.Equal("none", new string[0].ToCommaSeperated("none"));
            Assert.Equal("Reply - Sent", AnalyticsHelpers.BuildEventName("reply", "sent"));
        }

        private class Sink : ILogEventSink
        {
            public readonly List<LogEvent> Events = new();
            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }

        [Fact]
        public void LogMaskingHidesSensitivePropertiesAndValidNhsNumbersOnly()
        {
            var sink = new Sink();
            var logger = new LoggerConfiguration().Enrich.ApplyMasking(null).WriteTo.Sink(sink).CreateLogger();

            logger.Information("{Text} {Other} {Email} {UnmaskedEmail}",
                "patient 943 476 5919", "ref 943 476 5910", "a@b.com", "c@d.com");

            var props = sink.Events.Single().Properties.ToDictionary(x => x.Key, x => ((ScalarValue)x.Value).Value);
            Assert.Equal("patient ***MASKED_SUSPECTED_NHS_NUMBER***", props["Text"]);
            Assert.Equal("ref 943 476 5910", props["Other"]);
            Assert.NotEqual("a@b.com", props["Email"]);
            Assert.Equal("c@d.com", props["UnmaskedEmail"]);
        }
    }
}
