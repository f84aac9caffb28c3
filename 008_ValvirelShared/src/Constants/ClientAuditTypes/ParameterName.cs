/*
 * Holds parameter keys, each a const set by nameof so its value is exactly its own identifier; for
 * example, NHSNumber holds the string "NHSNumber". Renaming a member therefore also changes the
 * key string it produces, so any stored data written under the old key would no longer match.
 */
namespace valviRel.Shared.Constants.ClientAuditTypes
{
	public static class ParameterName
	{
		public const string NationalCode = nameof(NationalCode);
		public const string UserIdentifier = nameof(UserIdentifier);
		public const string UserDisplayName = nameof(UserDisplayName);
		public const string MessageId = nameof(MessageId);
		public const string NHSNumber = nameof(NHSNumber);
		public const string InternalPatientNumber = nameof(InternalPatientNumber);
		public const string SearchTerm = nameof(SearchTerm);
		public const string WriteToRecordData = nameof(WriteToRecordData);
		public const string WriteToRecordFullRequestData = nameof(WriteToRecordFullRequestData);
		public const string DocumentId = nameof(DocumentId);
		public const string AppointmentId = nameof(AppointmentId);
		public const string StartFromDate = nameof(StartFromDate);
		public const string StartFromDateTime = nameof(StartFromDateTime);
		public const string EndAtDateTime = nameof(EndAtDateTime);
		public const string WithinMinutes = nameof(WithinMinutes);
		public const string BeforeMinutes = nameof(BeforeMinutes);
		public const string DateOfSession = nameof(DateOfSession);
		public const string AppointmentSessionId = nameof(AppointmentSessionId);
		public const string SlotTypeId = nameof(SlotTypeId);
		public const string LastPatientId = nameof(LastPatientId);
		/// <summary>
		/// AccessPassword and TempFileDirectory are static fields rather than const, so they cannot
		/// be used as attribute arguments or switch case labels, and their values can be reassigned
		/// at run time.
		/// </summary>
		public static string AccessPassword = nameof(AccessPassword);
		public static string TempFileDirectory = nameof(TempFileDirectory);
	}
}
