using System.Collections.Immutable;
using System.Linq;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using valviRel.Shared.Classes;
using valviRel.Shared.Email;
using valviRel.Shared.Logging;
using Xunit;

namespace valviRel.Tests
{
    public class SharedTests
    {
        private class ListSink : ILogEventSink
        {
            public readonly System.Collections.Generic.List<LogEvent> Events = new System.Collections.Generic.List<LogEvent>();
            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }

        [Fact]
        public void InMemorySinkHandsItsBufferedStartupEventsOnToTheRealLoggerOnce()
        {
            // As the app starts: a buffering logger first, then the real one gets what was buffered.
            var inMemorySink = new InMemorySink();
            var early = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(inMemorySink, LogEventLevel.Verbose).CreateLogger();
            early.Verbose("first {n}", 1);
            early.Warning("second");

            var real = new ListSink();
            var logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(real).CreateLogger();
            inMemorySink.GetAndFlush().ForEach(x => logger.Write(x));

            Assert.Equal(new[] { "first 1", "second" }, real.Events.Select(x => x.RenderMessage()));
            Assert.Empty(inMemorySink.GetAndFlush());
        }

        [Fact]
        public void SecureEmailAddressesMatchTheirDomainOrAllowedSubdomainOnly()
        {
            var validator = new SecureDomainValidatorShared();
            var none = ImmutableArray<AllowedDomain>.Empty;

            Assert.True(validator.IsValidSecureEmailAddress("a.gp@nhs.net", none));
            Assert.True(validator.IsValidSecureEmailAddress("clinic@trust.nhs.net", none));
            Assert.True(validator.IsValidSecureEmailAddress("x@NHS.SCOT", none));
            // nhs.scot does not allow subdomains; a look-alike domain is not a subdomain.
            Assert.False(validator.IsValidSecureEmailAddress("x@board.nhs.scot", none));
            Assert.False(validator.IsValidSecureEmailAddress("x@evilnhs.net", none));
            Assert.False(validator.IsValidSecureEmailAddress("not an address", none));
            // A workspace's accredited domains are accepted as well.
            Assert.True(validator.IsValidSecureEmailAddress("x@care.example", ImmutableArray.Create(AllowedDomain.CreateExternal("care.example", false))));
        }

        [Fact]
        public void SecureUrlsAlsoAcceptNhsUkButNeverAddresses()
        {
            var validator = new SecureDomainValidatorShared();
            var none = ImmutableArray<AllowedDomain>.Empty;

            Assert.True(validator.IsValidSecureUrl("www.hospital.nhs.uk/referrals", none));
            Assert.False(validator.IsValidSecureEmailAddress("someone@hospital.nhs.uk", none));
            Assert.False(validator.IsValidSecureUrl("https://user@nhs.net/", none));
            Assert.False(validator.IsValidSecureUrl("https://example.com/", none));
            Assert.Equal(("https://www.nhs.net/a", "www.nhs.net"), validator.FormatUrlOrDefault("http://www.nhs.net:8080/a").Value);
        }

        [Fact]
        public void AddressWarningsNameNhsUkAndRetiredGovernmentDomains()
        {
            Assert.True(EmailHelper.IsNhsUkEmail("a@trust.nhs.uk"));
            Assert.False(EmailHelper.IsNhsUkEmail("a@nhs.net"));
            Assert.True(EmailHelper.IsGsiFamilyDomainEmailAddress("a@dept.gsi.gov.uk"));
            Assert.False(EmailHelper.IsGsiFamilyDomainEmailAddress("a@gov.uk"));
        }
    }
}
