/*
 * Lists the outcomes of validating a set of messages, such as none present, too many, or out of
 * order.
 */
namespace valviRel.Desktop.Shared.MessageValidation
{
    public enum MessagesValidityType
    {
        NoMessages,
        HasInvalidMessage,
        HasUnmodifiedMessage,
        ScheduledMessagesOutOfOrder,
        TooManyMessages,
        Valid,
        PatientMissingDateOfBirth,
        DocumentUploadInProgress,
    }
}
