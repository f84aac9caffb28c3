/*
 * Builds a consultation state for a session key and a system context.
 */
namespace valviRel.Domain
{
    public interface IConsultationStateFactory
    {
        IConsultationState CreateState(ISessionKey sessionKey, ISystemContext systemContext);
    }
}
