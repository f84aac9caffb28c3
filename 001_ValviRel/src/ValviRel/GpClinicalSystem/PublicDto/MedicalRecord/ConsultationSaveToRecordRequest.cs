/*
 * Extends the shared save-to-record request with the patient's internal Valvirel identifier.
 */
using valviRel.Shared.DTO.AmbientScribe;

namespace valviRel.GpClinicalSystem.PublicDto.MedicalRecord;

public class ConsultationSaveToRecordRequest : SaveToRecordRequest
{
    public required int ValvirelPatientId { get; set; }
}
