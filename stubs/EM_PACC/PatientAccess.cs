// Stand-in for the ALTATEC patient access COM library (EM_PACC), which only the clinical system
// installs. It declares the interface the program calls; the real object comes from COM at run time
// (PatientAccessCOMFactory) or from the mock principal system (ALTATECMockPatientAccess).
namespace EM_PACC
{
    public interface IPatientAccess_20100519
    {
        string ServerAddress { get; }
        string CurrentSessionID { get; }
        string CurrentDataBaseName { get; }
        object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome);
        object GetPatientSequence(string sessionID, int lastPatient, int number, out object Patients, out object error, out object outcome);
        object GetChangedPatients(string sessionID, string timelastaccessed, out object Patients, out object error, out object outcome);
        object Initialize(int applicationType, string address, string uci, string volumeGroup, string databaseName, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome);
        object GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome);
        object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome);
        object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome);
        object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome);
        object GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome);
        object GetPatientDemographics(string sessionID, int number, out object DemographicRecord, out object error, out object outcome);
        object GetCurrentPatientID(string sessionID, out int number, out object error, out object outcome);
        object SetAppointmentStatus(string sessionId, int appointmentID, int status, out object error, out object outcome);
        object GetAttachmentData(string sessionID, string patientID, out object matches, out object error, out object outcome);
        object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome);
        void Logout();
        object GetChangedPatientsMR(string sessionID, string DateTimeStartFrom, out object PatientsXML, out object error, out object outcome);
        object GetCodedRecord(string sessionID, int patientID, out object CodedRecordXML, out object error, out object outcome);
        object GetEvents(string sessionID, int patientID, int Days, out object EventsXML, out object error, out object outcome);
        object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID);
        object GetMedicationIssues(string sessionID, int patientID, int Days, out object MedicationIssues, out object error, out object outcome);
        object GetSentIn(string sessionID, int within, int before, int appsite, out object sentin, out object error, out object outcome);
        object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome);
        object GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome);
        object SwapPatient(string SessionId, int PatientId, out object error, out object outcome);
        object SetAppointmentStatusEx(string sessionId, int appointmentID, string PatientId, int status, out object error, out object outcome);
        object GetAppointmentConfiguration(string sessionID, string startDate, string endDate, out object AppointmentConfiguration, out object Error, out object outcome);
        object GetUserByID(string sessionID, int DBID, out object UserDetails, out object error, out object outcome);
        object GetAppointmentSessions(string sessionID, int appSite, string slotType, string fromDate, string endDate, out object AppointmentSessiosn, out object error, out object outcome);
        object GetSlotsForSession(string sessionID, int appointmentSessionID, out object SlotsForSession, out object error, out object outcome);
        object BookAppointment(string sessionID, int slotID, string PatientId, string Reason, string BookedBy, string bookingNote, out object slot, out object error, out object outcome);
        object CancelAppointment(string sessionID, int SlotID, string patientID, out object error, out object outcome);
        object GetPatientAppointments(string sessionID, string patientID, string startDate, string endDate, out object PatientAppointments, out object error, out object outcome);
        object SetSlotType(string sessionID, int slotID, string newtype, string text, out object error, out object outcome);
    }

    /// <summary>The COM class of the library, created from its CLSID.</summary>
    public interface PatientAccess_20100519 : IPatientAccess_20100519
    {
    }
}
