/*
 * Records either a selected patient identity or the reason none was selected. The constructor is
 * private, so only the two factories set these values.
 */
using valviRel.Shared.Patient;

namespace valviRel.Shared.MedicalRecord
{
    public class PatientSelection
    {
        /// <summary>
        /// No check is made on patientIdentity, so a null argument gives a selection with neither
        /// value set.
        /// </summary>
        public static PatientSelection CreateSelected(PatientIdentity patientIdentity) => new PatientSelection(patientIdentity, noneSelectedReason: null);

        public static PatientSelection CreateNoneSelected(NoneSelectedReason reason) => new PatientSelection(null, reason);

        private PatientSelection(PatientIdentity patientIdentity, NoneSelectedReason? noneSelectedReason)
        {
            PatientIdentity = patientIdentity;
            NoneSelectedReason = noneSelectedReason;
        }

        public PatientIdentity PatientIdentity { get; }
        public NoneSelectedReason? NoneSelectedReason { get; }
    }
}
