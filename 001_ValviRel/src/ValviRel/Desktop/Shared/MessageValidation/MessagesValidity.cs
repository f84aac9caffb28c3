/*
 * Single validation result that counts as a failure for every MessagesValidityType except Valid.
 */
namespace valviRel.Desktop.Shared.MessageValidation
{
    public class MessagesValidity : BaseMessageValidity
    {
        public MessagesValidity(MessagesValidityType validity, string message)
            : base(message)
        {
            Validity = validity;
        }

        public MessagesValidityType Validity { get; }
        public override bool IsFailure() => Validity != MessagesValidityType.Valid;
    }
}
