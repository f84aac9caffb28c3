/*
 * Declares synchronous writes of consultation items, or of a whole consultation, to a patient's
 * record. The caller argument defaults to the calling member's name through CallerMemberName.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Interfaces.WriteToRecord
{
    public interface IWriteToRecordOrchestrator 
    {
        Result WriteToRecord(PatientIdentity patientIdentity, ImmutableArray<ConsultationItem> consultationItems, [CallerMemberName] string caller = null);
        Result WriteConsultationToRecord(PatientIdentity patientIdentity, CreateConsultation consultation, [CallerMemberName] string caller = null);
    }
}
