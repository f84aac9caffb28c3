/*
 * Supplies fixed string path keys for mock organisation, record, patient, change and appointment
 * lookups, held as constants on a static class that is never instantiated.
 */
using System.Collections.Immutable;

namespace valviRel.SystemProvider.Mock
{
    public static class ALTATECMockConstants
    {
        /// <summary>
        /// Being const, each value is copied into calling assemblies at build time, so changing one
        /// means rebuilding those callers.
        /// </summary>
        public const string OrganisationPath = "MockOrganisationPath";
        public const string RecordPath = "MockRecordPath";
        public const string PatientDemographicsPath = "MockPatientDemographicsPath";
		public const string ChangedPatientsMedicalRecordsPath = "MockChangedPatientsMedicalRecordsPath";
		public const string ChangedPatientsDemographicsPath = "MockChangedPatientsDemographicsPath";
        public const string CodedRecordPath = "MockCodedRecordPath";
        public const string MatchedPatientsPath = "MockMatchedPatientsPath";
		public const string PatientSequencePath = "MockPatientSequencePath";
        /// <summary>
        /// From here on the values drop the Mock prefix and equal their constant names.
        /// </summary>
        public const string AppointmentConfigurationPath = "AppointmentConfigurationPath";
        public const string BookedPatientsPath = "BookedPatientsPath";
        public const string SlotsForSessionPath = "SlotsForSessionPath";
        public const string AppointmentSessionsPath = "AppointmentSessionsPath";
    }
}
