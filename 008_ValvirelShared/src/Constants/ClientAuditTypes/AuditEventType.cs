/*
 * Defines event-type strings as compile-time constants. Nearly every value comes from nameof, so
 * it equals its own identifier; for example, GetUser holds "GetUser". Const values are copied into
 * each assembly that reads them at build time, so an edited value reaches callers only after they
 * are rebuilt.
 */
namespace valviRel.Shared.Constants.ClientAuditTypes;

public static class AuditEventType
{
    /// <summary>
    /// With nameof the text follows the identifier, so renaming a constant also renames the string
    /// it yields. Any value recorded under the old name would then no longer match.
    /// </summary>
    public const string GetUser = nameof(GetUser);
    public const string GetOrganisation = nameof(GetOrganisation);
    public const string GetPatientDemographics = nameof(GetPatientDemographics);
    public const string GetMedicalRecord = nameof(GetMedicalRecord);
    public const string GetDocumentList = nameof(GetDocumentList);
    public const string GetDocument = nameof(GetDocument);
    public const string WriteToRecord = nameof(WriteToRecord);
    /// <summary>
    /// This constant interpolated string is allowed because its only part is itself const. It
    /// evaluates to "WriteToRecord_FullRequest" and follows any rename of WriteToRecord.
    /// </summary>
    public const string WriteToRecordFullRequest = $"{WriteToRecord}_FullRequest";
    public const string SearchPatients = nameof(SearchPatients);
    public const string SwapPatient = nameof(SwapPatient);
    public const string PatientDemographicSync = nameof(PatientDemographicSync);
    /// <summary>
    /// This is a literal that differs from the constant's name, so it yields "PatientRecordAccess"
    /// and keeps that text even if the constant is renamed.
    /// </summary>
    public const string PatientRecordView = "PatientRecordAccess";
    public const string GetDiary = nameof(GetDiary);
    public const string AppointmentBookSync = nameof(AppointmentBookSync);
    public const string AppointmentCancel = nameof(AppointmentCancel);
    public const string AppointmentBook = nameof(AppointmentBook);
    public const string BookableAppointmentBookSync = nameof(BookableAppointmentBookSync);
    public const string GetPatientSequence = nameof(GetPatientSequence);
    public const string GetCodedRecord = nameof(GetCodedRecord);
    public const string GetActiveProblems = nameof(GetActiveProblems);
    public const string GetChangedPatientsDemographics = nameof(GetChangedPatientsDemographics);
    public const string GetAppointmentConfiguration = nameof(GetAppointmentConfiguration);
    public const string GetAppointmentSessions = nameof(GetAppointmentSessions);
    public const string GetBookedPatients = nameof(GetBookedPatients);
    public const string GetSlotsForSession = nameof(GetSlotsForSession);
    public const string GetChangedPatientsMedicalRecords = nameof(GetChangedPatientsMedicalRecords);
    public const string GetAppointmentSlots = nameof(GetAppointmentSlots);
}
