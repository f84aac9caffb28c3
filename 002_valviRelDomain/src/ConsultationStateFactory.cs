/*
 * Creates one ConsultationState per session, passing in the system calls, delay service and
 * medical code provider that the factory holds and shares across every state it creates.
 */
using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public class ConsultationStateFactory : IConsultationStateFactory
    {
        private readonly ISystemCalls _systemCalls;
        private readonly ISmartDelayService _smartDelayService;
        private readonly IMedicalCodeProvider _medicalCodeProvider;

        public ConsultationStateFactory(ISystemCalls systemCalls, ISmartDelayService smartDelayService, IMedicalCodeProvider medicalCodeProvider)
        {
            _systemCalls = systemCalls;
            _smartDelayService = smartDelayService;
            _medicalCodeProvider = medicalCodeProvider;
        }

        /// <summary>
        /// Each state gets its own new message advice item generator, built on the shared system
        /// calls.
        /// </summary>
        public IConsultationState CreateState(ISessionKey sessionKey, ISystemContext systemContext)
        {
            var generator = new MessagePatientAdviceItemGenerator(_systemCalls);
            return new ConsultationState(sessionKey, systemContext, generator, _systemCalls, _smartDelayService, _medicalCodeProvider);
        }
    }
}
