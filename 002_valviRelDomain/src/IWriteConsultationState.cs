/*
 * Write side of consultation state, which updates the patient advice status and reports the
 * outcome as a bool.
 */
namespace valviRel.Domain
{
    public interface IWriteConsultationState
    {
        bool UpdatePatientAdviceStatus(PatientAdviceStatus adviceStatus);
    }
}
