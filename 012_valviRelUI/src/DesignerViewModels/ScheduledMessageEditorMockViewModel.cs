/*
 * Supplies a scheduled message editor holding one fixed sample message that already carries an
 * error validation, together with an advice message mock. Update and Dispose ignore their input,
 * so the message never changes after construction.
 */
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Commands;
using valviRel.UI.MessagePatient;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Shared.Attachments;
using valviRel.Shared.Services.Patients;

namespace valviRel.UI.DesignerViewModels
{
    public class ScheduledMessageEditorMockViewModel : IScheduledMessageEditorViewModel, IDisposable
    {
        public bool IsRemoveMessageEnabled { get; } = true;
        public AdviceMessage InputMessage { get; }
        public string TextMessageTitle => "Message Title";
        /// <summary>
        /// Never assigned, so it reads null.
        /// </summary>
        public ICommand RemoveMessageCommand { get; }
        public IAdviceMessageViewModel AdviceMessage { get; } = new AdviceMessageMockViewModel();

        public ScheduledMessageEditorMockViewModel()
        {
            // The message gets a validation set holding a single Error entry before it is passed
            // into the AdviceMessage constructor, so the sample starts with one error.
            var messageValidity = new MessageValidity(MessageValidityType.Error, "message error!");
            var validations = new MessageValidations<MessageValidity>();
            validations.Add(messageValidity);
            // Arguments are positional; apart from the strings, they include true, the current
            // time, ScheduleOff and an empty attachment list.
            InputMessage = new AdviceMessage(
                "",
                validations,
                "Please DO NOT reply to this email address as it will NOT be delivered to your healthcare provider",
                "I am a text message",
                "links",
                "signOff",
                "sayonara",
                "message title",
                true,
                DateTime.Now,
                null,
                0,
                null,
                SelectedSchedule.ScheduleOff,
                ImmutableArray<Attachment>.Empty
            );
        }

        public void Update(AdviceMessage scheduledMessage, string messageTail)
        {}

        public void Dispose() {}
    }
}
