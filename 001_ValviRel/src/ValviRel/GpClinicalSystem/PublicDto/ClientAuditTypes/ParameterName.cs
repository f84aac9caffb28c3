/*
 * Names the parameter keys used in client audit entries as shared string constants, and each value
 * equals its field name.
 */
namespace valviRel.GpClinicalSystem.PublicDto.ClientAuditTypes {
    public static class ParameterName {
        public const string NationalCode = "NationalCode";
        public const string UserIdentifier = "UserIdentifier";
        public const string UserDisplayName = "UserDisplayName";
        public const string NHSNumber = "NHSNumber";
        public const string InternalPatientNumber = "InternalPatientNumber";
        public const string SearchTerm = "SearchTerm";
        public const string WriteToRecordData = "WriteToRecordData";
        public const string DocumentId = "DocumentId";
        public const string AppointmentId = "AppointmentId";
        public const string StartFromDate = "StartFromDate";
        public const string StartFromDateTime = "StartFromDateTime";
        public const string EndAtDateTime = "EndAtDateTime";
        public const string WithinMinutes = "WithinMinutes";
        public const string BeforeMinutes = "BeforeMinutes";
        public const string DateOfSession = "DateOfSession";
        public const string AppointmentSessionId = "AppointmentSessionId";
        public const string SlotTypeId = "SlotTypeId";
        public const string LastPatientId = "LastPatientId";
        /// <summary>
        /// These two are static fields, not const. They are read at run time, can be reassigned,
        /// and cannot appear where a constant is required, such as attribute arguments or case
        /// labels.
        /// </summary>
        public static string AccessPassword = "AccessPassword";
        public static string TempFileDirectory = "TempFileDirectory";
    }
}
