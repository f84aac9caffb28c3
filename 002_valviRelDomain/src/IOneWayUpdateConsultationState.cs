/*
 * A read-only consultation view plus three updates: a refresh from the principal system, recording
 * an attempted action and a finish call.
 */
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public interface IOneWayUpdateConsultationState : IReadConsultationState
    {
        bool UpdateFromPrincipalSystem(IPatientDemographics demographics, IConsentRecord consentRecord);

        void AddAttemptedAction(ActionTypeSuccessWithResult typeSuccess);

        void ConsultationStateFinished();
    }
}
