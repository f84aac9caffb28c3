using System.Collections.Immutable;
using System.Linq;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using valviRel.Shared.Classes;
using valviRel.Shared.Email;
using valviRel.Shared.Logging;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.MedicalRecord.ALTATEC;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using Valvirel.Library.Extensions;
using Xunit;
using static Valvirel.Ticket.PublicDto.PatientThreadFloreyResponses;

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

        private const string SystmOneRecord = @"<ClientIntegrationResponse>
  <Function>GetPatientRecord</Function>
  <Response>
    <Identity><NHSNumber>9434765919</NHSNumber><PseudoNumber>P77</PseudoNumber></Identity>
    <Demographics>
      <Title>Mrs</Title><FirstName>Ann</FirstName><Surname>Smith</Surname><Sex>F</Sex><DateOfBirth>1960-02-03</DateOfBirth>
      <MobileTelephone>07700900123</MobileTelephone><SMSConsent>Yes</SMSConsent>
      <Address><HouseNumber>12</HouseNumber><Road>High St</Road><Town>Leeds</Town><County>LEEDS</County><Postcode>LS1 1AA</Postcode></Address>
    </Demographics>
    <Clinical>
      <Event>
        <DateTime>2024-01-05T10:00:00</DateTime><DoneBy>Dr Jones</DoneBy>
        <ClinicalCode><Code><Code>195967001</Code><Scheme>Snomed</Scheme><Term>Asthma</Term></Code><ProblemUID>0d355345ae834e52</ProblemUID><ProblemSeverity>Minor</ProblemSeverity></ClinicalCode>
        <ClinicalCode><Code><Code>XaJ2E</Code><Scheme>CTV3</Scheme><Term>Systolic BP</Term></Code><Value>128</Value><Units>mmHg</Units><Comparator>7</Comparator></ClinicalCode>
        <Narrative><Line>Seen in   clinic</Line></Narrative>
      </Event>
      <Event>
        <DateTime>2023-06-01T09:00:00</DateTime>
        <RepeatMedication><Drug><ProductID>d1</ProductID><Scheme>Dmd</Scheme><Name>Salbutamol inhaler</Name></Drug><StartDate>2023-06-01</StartDate><NumberOfIssues>2</NumberOfIssues></RepeatMedication>
      </Event>
      <Event>
        <DateTime>2023-07-01T09:00:00</DateTime>
        <Medication><Drug><ProductID>d1</ProductID><Scheme>Dmd</Scheme><Name>Salbutamol inhaler</Name></Drug><StartDate>2023-07-01T09:00:00</StartDate><EndDate>9999-12-31T00:00:00</EndDate><RepeatIssue /></Medication>
        <Medication><Drug><ProductID>d2</ProductID><Scheme>Multilex</Scheme><Name>Amoxicillin</Name></Drug><StartDate>2023-07-01T09:00:00</StartDate><EndDate>2023-07-08T09:00:00</EndDate><IsEnded>true</IsEnded></Medication>
      </Event>
    </Clinical>
  </Response>
</ClientIntegrationResponse>";

        [Fact]
        public void SystmOneRecordXmlBecomesTheMedicalRecordModel()
        {
            var response = XMLHelpers.GetClassFromString<GetPatientRecordResponse>(SystmOneRecord, "SystmOne");
            var record = SystmOneMedicalRecordMapper.GetMedicalRecord(response);

            var demographics = record.PatientDemographics;
            Assert.Equal("Ann", demographics.PatientName.FirstNames);
            Assert.Equal("Smith", demographics.PatientName.Surname);
            Assert.Equal(Gender.Female, demographics.Gender);
            Assert.Equal(new System.DateTime(1960, 2, 3), demographics.DateOfBirth);
            Assert.Equal("12 high st, leeds, ls1 1aa", demographics.Contact.Address);
            Assert.Equal("9434765919", demographics.PatientIdentity.GetNhsNumber());
            Assert.True(record.SmsConsent.HasConsented);

            var problem = Assert.Single(record.Problems);
            Assert.Equal(Severity.Minor, problem.Severity);
            Assert.Equal(ProblemStatus.Active, problem.Status);
            Assert.Equal(Scheme.SNOMED, problem.CodedTerm.Codes.Single().CodeScheme);

            // Only the valued code is an investigation; codes and narrative make the consultation.
            var investigation = Assert.Single(record.Investigations);
            Assert.Equal(128, investigation.NumericItem.Value);
            Assert.Equal("<", investigation.NumericItem.NumericOperator);
            var consultation = Assert.Single(record.Consultations);
            Assert.Equal("Dr Jones", consultation.UserFullName);
            Assert.Equal(new[] { null, null, "Seen in clinic" }, consultation.Items.Select(x => x.FreeText));
        }

        [Fact]
        public void SystmOneRepeatIssueIsLinkedToItsRepeatAndAcuteEndedIsPast()
        {
            var record = SystmOneMedicalRecordMapper.GetMedicalRecord(XMLHelpers.GetClassFromString<GetPatientRecordResponse>(SystmOneRecord, "SystmOne"));

            Assert.Equal(2, record.Medications.Length);
            var repeat = record.Medications.Single(x => x.Type == PrescriptionType.Repeat);
            Assert.Equal("Salbutamol inhaler", repeat.CodedItem.Codes.Single().Term);
            Assert.Single(repeat.Issues);
            Assert.Equal(MedicationStatus.Current, repeat.Status);
            var acute = record.Medications.Single(x => x.Type == PrescriptionType.Acute);
            Assert.Equal(MedicationStatus.Past, acute.Status);
            Assert.Equal(7, acute.DurationDays);
        }

        [Fact]
        public void PatientIdentitiesMatchOnOneSharedIdentifierOfTheSameType()
        {
            var byNhs = new PatientIdentity(new NhsNumber("9434765919"), new AltatecId(1, 4));
            Assert.True(byNhs.IdentifiesSamePatient(new PatientIdentity(new NhsNumber("9434765919"))));
            Assert.True(byNhs.IdentifiesSamePatient(new PatientIdentity(new AltatecId(1, 4))));
            // The same patient number at another practice is another patient.
            Assert.False(byNhs.IdentifiesSamePatient(new PatientIdentity(new AltatecId(2, 4))));
            Assert.False(new PatientIdentity(new SystmOnePseudoNumber("A1", "P1")).IdentifiesSamePatient(new PatientIdentity(new SystmOnePseudoNumber("B2", "P1"))));
            Assert.False(byNhs.IdentifiesSamePatient(null));
        }

        [Fact]
        public void SystmOneIdentityCombinesNhsAndPseudoNumbersAndNeedsOne()
        {
            var identity = SystmOneMedicalRecordMapper.MapPatientIdentity("9434765919", "A1", "P1");
            Assert.Equal("9434765919", identity.GetNhsNumber());
            Assert.NotNull(identity.GetSystmOneIdFor("A1"));
            Assert.Null(SystmOneMedicalRecordMapper.MapPatientIdentity("", "A1", null));
        }

        [Fact]
        public void ConsentCodesAreFoundByCodeAndSchemeWithWhatTheyCover()
        {
            var given = SmsConsentCodes.TryGetConsentGiven(new MedicalCodeIdentity("911361000000104", Scheme.SNOMED));
            Assert.Equal(ConsentCommunicationContentType.TestResults, given.Value.Item2);
            Assert.NotNull(EmailConsentCodes.TryGetConsentDeclined(new MedicalCodeIdentity("9Ndy.", Scheme.READV2)));
            // A declined code is not a given one, and the scheme must match too.
            Assert.Null(SmsConsentCodes.TryGetConsentGiven(new MedicalCodeIdentity("513631000000106", Scheme.SNOMED)));
            Assert.Null(SmsConsentCodes.TryGetConsentGiven(new MedicalCodeIdentity("911361000000104", Scheme.READV2)));
        }

        [Fact]
        public void PracticeBankHolidaysFollowTheRegionOfItsNationalCode()
        {
            var scottishNewYear = new System.DateTime(2026, 1, 2);
            Assert.Contains(scottishNewYear, BankHolidays.GetHolidaysByNationalCode("S12345").Holidays);
            Assert.DoesNotContain(scottishNewYear, BankHolidays.GetHolidaysByNationalCode("A81001").Holidays);
            Assert.Null(BankHolidays.GetHolidaysByNationalCode("nonsense").Holidays);
        }

        private class TestCodeProvider : MedicalCodeProviderBase
        {
            public int FallbackCalls;
            protected override System.Threading.Tasks.Task<WrappedResult<MedicalCode>> _GetSnomedCodeFallback(MedicalCodeIdentity code)
            {
                FallbackCalls++;
                return System.Threading.Tasks.Task.FromResult(code.Code == "111"
                    ? WrappedResult.Create(new MedicalCode("111", Scheme.SNOMED, "From server"))
                    : WrappedResult.Fail<MedicalCode>("unknown"));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task MedicalCodesComeFromTheBuiltInListThenTheServerElseAPlaceholder()
        {
            var provider = new TestCodeProvider();

            Assert.Equal("Mobile telephone number", (await provider.GetMedicalCode(PatientAdviceCodes.MobilePhoneSnomed.ToIdentity())).Term);
            Assert.Equal(0, provider.FallbackCalls);
            Assert.Equal("From server", (await provider.GetMedicalCode(new MedicalCodeIdentity("111", Scheme.SNOMED))).Term);
            // READ codes never go to the server; an unknown one shows its code as its term.
            var unknownRead = await provider.GetMedicalCode(new MedicalCodeIdentity("XYZ..", Scheme.READV2));
            Assert.Equal("XYZ..", unknownRead.Term);
            Assert.Equal(1, provider.FallbackCalls);
        }

        [Fact]
        public async System.Threading.Tasks.Task AltatecConsultationNeedsPushDataAndWritesCodedEventsAndAttachments()
        {
            var provider = new TestCodeProvider();
            var consultation = new CreateConsultation(System.Guid.NewGuid(), new System.DateTime(2026, 3, 2, 9, 30, 0), ImmutableArray.Create<ConsultationItem>(
                ConsultationItemHelper.CreateAttachment("a1", "Photo", "Rash photo", "rash.png", new byte[] { 1, 2, 3 }),
                ConsultationItemHelper.CreateComment("Feeling better", "Patient says", CodedTerm.Single(new MedicalCode("111", Scheme.SNOMED, "x")))));

            Assert.Null(await MedicalRecordCreator.GetNewConsultation(provider, "42", new MedicalRecordPushData("G1", null, "L1", "LG", "Clinic"), consultation));

            var record = await MedicalRecordCreator.GetNewConsultation(provider, "42", new MedicalRecordPushData("G1", "GG", "L1", "LG", "Clinic"), consultation);
            var elements = record.ConsultationList.Single().ElementList;
            // Ordered by item type: the comment before the attachment (Additional).
            var comment = Assert.IsType<EventType>(elements[0].Item);
            Assert.Equal(StringCodeTypeScheme.SNOMED, comment.Code.Scheme);
            Assert.Equal("From server", comment.DisplayTerm);
            Assert.Equal("Patient says: Feeling better", comment.DescriptiveText);
            Assert.Equal("23", elements[1].Header.Value);
            Assert.Equal("AQID", Assert.IsType<valviRel.Shared.Xml.AttachmentType>(elements[1].Item).AttachmentData);

            var xml = XMLHelpers.GetStringFromClass(record);
            Assert.Contains("<Attachment>", xml);
            Assert.Equal("42", XMLHelpers.GetClassFromString<MedicalRecordType>(xml, "test").PatientID);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnAltatecEventTakesItsFirstKnownCodeOverAnUnknownOne()
        {
            // "000" sorts first but is known nowhere; "111" comes from the server.
            var consultation = new CreateConsultation(System.Guid.NewGuid(), new System.DateTime(2026, 3, 2, 9, 30, 0), ImmutableArray.Create<ConsultationItem>(
                ConsultationItemHelper.CreateComment("Feeling better", "Patient says", new CodedTerm(ImmutableArray.Create(
                    new MedicalCode("000", Scheme.SNOMED, "x"), new MedicalCode("111", Scheme.SNOMED, "y"))))));

            var record = await MedicalRecordCreator.GetNewConsultation(new TestCodeProvider(), "42", new MedicalRecordPushData("G1", "GG", "L1", "LG", "Clinic"), consultation);

            var comment = Assert.IsType<EventType>(record.ConsultationList.Single().ElementList[0].Item);
            Assert.Equal("From server", comment.DisplayTerm);
            Assert.Equal("111", comment.Code.Value);
        }

        [Fact]
        public async System.Threading.Tasks.Task FloreyAnswersBecomeConsultationItemsWithTheirCodesAndAttachmentCounts()
        {
            var attachments = ImmutableArray.Create(
                new FloreyPatientAttachment { AttachmentId = "1" },
                new FloreyPatientAttachment { AttachmentId = "2", Event = new FloreyPatientAttachment.AttachmentEvent { IsSoftDelete = true } });
            var responses = ImmutableArray.Create(
                new FloreyResponse
                {
                    Question = "Smoker?",
                    Answer = FloreyAnswer.CreateComplete("Yes",
                        ImmutableArray.Create(FloreyWriteToRecordData.Create("Yes", valviRel.Shared.DTO.SnomedCode.Create("111"), null,
                            FloreyResponseCodeWriteToRecordType.History)),
                        attachments)
                },
                new FloreyResponse
                {
                    Question = "Anything else?",
                    Answer = FloreyAnswer.CreateComplete(null,
                        ImmutableArray.Create(FloreyWriteToRecordData.Create(null, null, null,
                            FloreyResponseCodeWriteToRecordType.Comment)),
                        null)
                });

            var writeItems = FloreyMappingHelpers.BuildFloreyWriteToRecordItems(responses);
            Assert.Equal(FloreyCodeWriteToRecordType.History, writeItems[0].WriteToRecordType);
            Assert.Equal(1, writeItems[0].AttachmentCount);

            var items = await new ConsultationItemGenerator(new TestCodeProvider()).GenerateInitialConsultationItems(
                new System.DateTimeOffset(2026, 3, 2, 9, 30, 0, System.TimeSpan.Zero), true, writeItems, ImmutableArray<FloreyCode>.Empty);

            Assert.Equal("Online questionnaire completed by patient", items.First().FreeText);
            var history = items.First(x => x.Type == ConsultationItemType.History);
            Assert.Equal("Smoker?: Yes\nPatient uploaded 1 attachment", history.FreeText);
            Assert.Equal("From server", history.CodedTerm.Codes.Single().Term);
            Assert.Contains(items, x => x.FreeText == "Anything else?: No answer");
            Assert.StartsWith("Received on: ", items.Last().FreeText);
        }

        [Fact]
        public async System.Threading.Tasks.Task ACodedFloreyAnswerIsWrittenToTheRecordOnce()
        {
            var writeItems = FloreyMappingHelpers.BuildFloreyWriteToRecordItems(ImmutableArray.Create(
                new FloreyResponse
                {
                    Question = "Smoker?",
                    Answer = FloreyAnswer.CreateComplete("Yes",
                        ImmutableArray.Create(FloreyWriteToRecordData.Create("Yes", valviRel.Shared.DTO.SnomedCode.Create("111"), null,
                            FloreyResponseCodeWriteToRecordType.History)),
                        null)
                }));

            var items = await new ConsultationItemGenerator(new TestCodeProvider()).GenerateInitialConsultationItems(
                new System.DateTimeOffset(2026, 3, 2, 9, 30, 0, System.TimeSpan.Zero), true, writeItems, ImmutableArray<FloreyCode>.Empty);

            Assert.Equal("Smoker?: Yes", Assert.Single(items, x => x.Type == ConsultationItemType.History).FreeText);
        }
    }
}
