/*
 * Immutable pair of error type and message; NativeToWebMessage.CreateError leaves Message null
 * when no text is given.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public class Error
    {
        public Error(ErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        public ErrorType Type { get; }
        public string Message { get; }
    }
}
