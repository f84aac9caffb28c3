using System;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Domain;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;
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

        [Fact]
        public void SmartDelayMovesAnEveningMessagePastEasterAndTheWeekend()
        {
            var delay = new SmartDelayService().GetSmartDelay("A81001", new DateTime(2026, 4, 2, 19, 0, 0));

            Assert.Equal(new DateTime(2026, 4, 7, 8, 0, 0), delay.Value.DelayTime);
            Assert.Equal(DelayReason.BankHoliday, delay.Value.Reason);
        }

        [Fact]
        public void SmartDelayLeavesWorkingHoursAloneAndMovesAnEarlyMessageToOpening()
        {
            var service = new SmartDelayService();

            Assert.Null(service.GetSmartDelay("A81001", new DateTime(2026, 3, 4, 11, 0, 0)));
            var early = service.GetSmartDelay("A81001", new DateTime(2026, 3, 4, 6, 30, 0)).Value;
            Assert.Equal(new DateTime(2026, 3, 4, 8, 0, 0), early.DelayTime);
            Assert.Equal(DelayReason.OutOfHours, early.Reason);
        }

        [Fact]
        public void AnSmsOverTheCharacterLimitFailsWithItsFragmentCountWhileEmailHasNoLimit()
        {
            var message = new PatientAdviceMessage(new string('a', 200), "Thanks", null, null, false, null,
                DocumentTracker.Empty, MessageEditState.UnmodifiedByUser);
            var organisation = new OrganisationIdentity(1, "A81001", "Riverside Surgery", null, null, null);

            var sms = message.GetValidation(organisation, null, PatientAdviceMessageDelivery.Sms, 160);
            Assert.Contains(sms.Failures, x => x.Validity == MessageValidityType.TooManyLetters);
            Assert.EndsWith("/160 (2 fragments)", sms.CharacterCountDisplayShort);

            var email = message.GetValidation(organisation, null, PatientAdviceMessageDelivery.Email, 160);
            Assert.Empty(email.Failures);
            Assert.Null(email.CharacterCountDisplayShort);
        }

        [Fact]
        public void WorkflowCommandStackUndoesAndRedoesConsultationEditsAndMergesRepeatedEditsOfOneField()
        {
            // Joined as CompositionRoot registers them and WorkflowStateHelper/ServiceBase use them.
            var key = new SessionKey(Guid.NewGuid());
            var repository = new WorkflowModelRepository();
            var model = repository.GetCreateModel(key, new WorkflowModelFactory().Create);
            var context = new SystemContext(UserIdentity.Empty, new OrganisationIdentity(1, "A81001", "Riverside Surgery", null, null, null),
                null, true, PatientDemographics.FromPatientIdOnly(null), LazyHelper.CreateEager(ConsentRecord.CreateEmptyCouldNotLoad),
                "Dr Grey", ClinicianPreferences.Default);
            Assert.True(model.WorkflowState.RegisterConsultationState(
                new ConsultationStateFactory(new SystemCalls(), new SmartDelayService(), new MedicalCodeProvider(new OfflineSnomedLoader())).CreateState(key, context)));

            var stack = repository.GetCommandStack(key);
            bool SetSms(string number, bool merge) => stack.Execute(CommandAction.Wrap(ConsultationStateCommandType.UpdatePatientAdviceDetails), "sms",
                m => m.WorkflowState.ConsultationState.UpdatePatientAdviceStatus(
                    m.WorkflowState.ConsultationState.PatientAdviceStatus.CloneWithPatientChanges("Ann", number, null)), merge);
            string Sms() => repository.GetModelState(key).ConsultationState.PatientAdviceStatus.SMSNumber;

            var initialSms = Sms();

            Assert.True(SetSms("07700900001", merge: true));
            Assert.True(SetSms("07700900002", merge: true));
            Assert.True(stack.Execute(CommandAction.Wrap(ConsultationStateCommandType.UpdateAdviceType),
                m => m.WorkflowState.ConsultationState.UpdatePatientAdviceStatus(
                    m.WorkflowState.ConsultationState.PatientAdviceStatus.CloneWithAdviceType(AdviceType.VideoConsult))));

            Assert.True(stack.Undo());
            Assert.Equal(AdviceType.None, repository.GetModelState(key).ConsultationState.PatientAdviceStatus.ActiveWorkflow);
            Assert.Equal("07700900002", Sms());
            Assert.True(stack.Undo());
            Assert.Equal(initialSms, Sms());
            Assert.False(stack.Undo());
            Assert.True(stack.Redo());
            Assert.Equal("07700900002", Sms());

            Assert.True(SetSms("07700900003", merge: false));
            Assert.False(stack.Redo());
            Assert.True(repository.ClearState(key));
            Assert.Null(repository.GetCommandStack(key));
        }

        // This loader answers as the server does when offline.
        private class OfflineSnomedLoader : valviRel.Desktop.Shared.Interfaces.IWebSnomedCodeLoader
        {
            public System.Threading.Tasks.Task<WrappedResult<MedicalCode>> GetSnomedCodeByConceptId(string conceptId)
                => System.Threading.Tasks.Task.FromResult(WrappedResult.Fail<MedicalCode>("offline"));
        }
    }
}
