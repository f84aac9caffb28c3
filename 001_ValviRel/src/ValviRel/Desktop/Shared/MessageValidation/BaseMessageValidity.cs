/*
 * Base for validation results: holds a message set at construction; subclasses decide IsFailure.
 */
namespace valviRel.Desktop.Shared.MessageValidation
{
    public abstract class BaseMessageValidity
    {
        public string Message { get; }

        public abstract bool IsFailure();

        protected BaseMessageValidity(string message)
        {
            Message = message;
        }
    }
}
