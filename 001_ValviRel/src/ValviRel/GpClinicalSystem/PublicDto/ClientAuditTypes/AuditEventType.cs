/*
 * Holds audit event type names as string constants, loosely grouped into user and organisation
 * lookups, patient record access, search, sync and appointments. Every value except
 * PatientRecordView comes from nameof and so equals its constant's name; PatientRecordView is
 * stored as PatientRecordAccess.
 */
namespace valviRel.GpClinicalSystem.PublicDto.ClientAuditTypes
{
	public static class AuditEventType
	{
		/// <summary>
		/// nameof gives the identifier as a compile-time string, so GetUser holds the text GetUser,
		/// and renaming a constant also changes the value it stands for.
		/// </summary>
		public const string GetUser = nameof(GetUser);
		public const string GetOrganisation = nameof(GetOrganisation);

		// patient
		public const string GetPatientDemographics = nameof(GetPatientDemographics);
		public const string GetMedicalRecord = nameof(GetMedicalRecord);
		public const string GetDocumentList = nameof(GetDocumentList);
		public const string GetDocument = nameof(GetDocument);
		public const string WriteToRecord = nameof(WriteToRecord);

		public const string SearchPatients = nameof(SearchPatients);
		public const string SwapPatient = nameof(SwapPatient);

		// sync
		public const string PatientDemographicSync = nameof(PatientDemographicSync);

		// read
		public const string PatientRecordView = "PatientRecordAccess";

		// appointment
		public const string GetDiary = nameof(GetDiary);
		/// <summary>
		/// AppointmentBookSync and BookableAppointmentBookSync are different strings, so each name
		/// records a different event type.
		/// </summary>
		public const string AppointmentBookSync = nameof(AppointmentBookSync);
		public const string AppointmentCancel = nameof(AppointmentCancel);
		public const string AppointmentBook = nameof(AppointmentBook);
		public const string BookableAppointmentBookSync = nameof(BookableAppointmentBookSync);

		public const string GetPatientSequence = nameof(GetPatientSequence);
		public const string GetCodedRecord = nameof(GetCodedRecord);

		public const string GetChangedPatientsDemographics = nameof(GetChangedPatientsDemographics);

		public const string GetAppointmentConfiguration = nameof(GetAppointmentConfiguration);
		public const string GetAppointmentSessions = nameof(GetAppointmentSessions);
		public const string GetBookedPatients = nameof(GetBookedPatients);
		public const string GetSlotsForSession = nameof(GetSlotsForSession);

		public const string GetChangedPatientsMedicalRecords = nameof(GetChangedPatientsMedicalRecords);

		public const string GetAppointmentSlots = nameof(GetAppointmentSlots);
	}
}
