/*
 * Records one write of thread content to a patient: who wrote it, when, to which patient, and
 * whether it succeeded. PatientThreadContentPatientInitiated filters these by WrittenTo.
 */
using System;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadWriteEvent
    {
        public PatientThreadWriteEvent(PatientThreadUser writtenBy, DateTimeOffset writtenAt, PatientIdentity writtenTo, bool writeSuccess)
        {
            WrittenBy = writtenBy;
            WrittenAt = writtenAt;
            WrittenTo = writtenTo;
            WriteSuccess = writeSuccess;
        }

        public PatientThreadUser WrittenBy { get; }
        public DateTimeOffset WrittenAt { get; }
        public PatientIdentity WrittenTo { get; }
        public bool WriteSuccess { get; }
    }
}
