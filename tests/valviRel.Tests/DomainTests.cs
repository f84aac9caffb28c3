using System;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Domain;
using valviRel.Shared.Classes;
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
        public void CommandStackUndoesAndRedoesAndMergesRepeatedEditsOfOneField()
        {
            var state = new CountState();
            var stack = new CountStack(state);
            var edit = CommandAction.Wrap(ConsultationStateCommandType.UpdatePatientMessageBody);

            stack.Execute(edit, "body", s => { s.Value = 1; return true; }, tryMergePrevious: true);
            stack.Execute(edit, "body", s => { s.Value = 2; return true; }, tryMergePrevious: true);
            stack.Execute(CommandAction.Wrap(ConsultationStateCommandType.UpdatePatientMessageSignoff), s => { s.Value = 3; return true; });

            Assert.True(stack.Undo());
            Assert.Equal(2, state.Value);
            Assert.True(stack.Undo());
            Assert.Equal(0, state.Value);
            Assert.False(stack.Undo());
            Assert.True(stack.Redo());
            Assert.Equal(2, state.Value);

            stack.Execute(edit, "body", s => { s.Value = 5; return true; }, tryMergePrevious: false);
            Assert.False(stack.Redo());
        }

        private class CountState : ICommandStackState
        {
            public int Value;

            public void ApplyStateData(ICommandStackData data) => Value = ((Snapshot)data).Value;

            public ICommandStackData CaptureStateData() => new Snapshot { Value = Value };

            private class Snapshot : ICommandStackData
            {
                public int Value;
            }
        }

        private class CountStack : CommandStack<ICommandAction, CountState>
        {
            public CountStack(CountState state) : base(state)
            {
            }
        }
    }
}
