/*
 * States whether the API can be used and, if not, which message says why. Ready builds a new
 * instance on each read with a null message, and NotReady always carries a message.
 */
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class RegistrationResult
    {
        public static RegistrationResult Ready => new RegistrationResult(true, null);
        public static RegistrationResult NotReady(MessageType notReadyMessage) => 
            new RegistrationResult(false, notReadyMessage);

        private RegistrationResult(bool canUseApi, MessageType? notReadyMessage)
        {
            CanUseApi = canUseApi;
            NotReadyMessage = notReadyMessage;
        }

        public bool CanUseApi { get; }
        public MessageType? NotReadyMessage { get; }
    }
}
