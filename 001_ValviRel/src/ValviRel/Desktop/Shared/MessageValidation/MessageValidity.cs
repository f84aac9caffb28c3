/*
 * Single validation result that counts as a failure for every MessageValidityType except Valid.
 */
namespace valviRel.Desktop.Shared.MessageValidation
{
    public class MessageValidity : BaseMessageValidity
    {
        public MessageValidity(MessageValidityType validity, string message)
            : base(message)
        {
            Validity = validity;
        }

        public MessageValidityType Validity { get; }
        public override bool IsFailure() => Validity != MessageValidityType.Valid;
    }
}
