/*
 * Describes the session-based call surface of the clinical system's API. A caller first runs
 * Initialize, InitializeWithID or Logon. Every call other than Logout, Logon and the two
 * Initialize methods then takes a session id string as its first argument. Every method except
 * Logout returns object and hands back its data, error and outcome through out parameters typed
 * object, which the caller must cast or unbox. Dates are passed as strings throughout. Patient ids
 * are ints in some calls and strings in others, so each argument must match the form its method
 * declares.
 */
namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Value types are returned as annotated. Public fields are manually boxed in order to match the API funciton signature (i.e object sessionID should really be a string sessionId)
    /// But due to the interface match, this cannot be changed. Value types would return just the default value due to the unboxing process.
    /// </summary>
    public interface IAltatecInterface
    {
        /// <summary>
        /// All three properties have only getters, so their values are set by the implementation
        /// and cannot be changed through this interface.
        /// </summary>
        string ServerAddress { get; }

        string CurrentSessionID { get; }

        string CurrentDataBaseName { get; }

        /// <summary>
        /// Takes a login id, a user name and a password, and returns the session id through
        /// sessionID; it is one of the few calls that needs no prior session.
        /// </summary>
        object Logon(string loginID, string userName,
            string password,
            // -- out
            out object sessionID,
            out object error,
            out object outcome);

        /// <summary>
        /// lastPatient and number are both ints here, unlike the string patient ids taken by
        /// FileRecord and the appointment calls.
        /// </summary>
        object GetPatientSequence(string sessionID, int lastPatient, int number,
            // -- out
            out object Patients,
            out object error,
            out object outcome);

        /// <summary>
        /// The time is a string, not a DateTime, so its format is fixed by whoever builds the
        /// argument; GetChangedPatientsMR takes the same kind of string.
        /// </summary>
        object GetChangedPatients(string sessionID, string timelastaccessed,
            // -- out
            out object Patients,
            out object error,
            out object outcome);

        /// <param name="applicationType">int is boxed at call</param>
        object Initialize(int applicationType, string address, string uci, string volumeGroup,
            string databaseName,
            // -- out
            out object CDB,
            out object productName,
            out object version,
            out object loginID,
            out object error,
            out object outcome);

        object GetMatchedPatient(string sessionID, string matchTerm,
            // -- out
            out object matches, // matches is a list of MatchedPatients(sex,history,date,dob,lrn,baby,dater,name,mobiletel,phonenum,phonename)
            out object error,
            out object outcome);

        object GetMedicalRecord(string sessionID, int number,
            // -- out
            out object MedicalRecord,
            out object error,
            out object outcome);

        object GetOrganisation(string sessionID,
            // -- out
            out object organisation,
            out object error,
            out object outcome);

        /// <summary>
        /// Takes an access password, a string patient id, an xml payload and an attachment path;
        /// besides the return value, only error and outcome come back.
        /// </summary>
        object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath,
            // -- out
            out object error,
            out object outcome);

        object GetCurrentUser(string sessionID,
            // -- out
            out object UserDetails,
            out object error,
            out object outcome);

        object GetPatientDemographics(string sessionID, int number,
            // -- out
            out object DemographicRecord,
            out object error,
            out object outcome);

        /// <summary>
        /// This is the only out parameter typed as a value type: number comes back as an int, not
        /// as a boxed object.
        /// </summary>
        object GetCurrentPatientID(string sessionID,
            // -- out
            out int number,
            out object error,
            out object outcome);

        object SetAppointmentStatus(string sessionId, int appointmentID, int status, // status is boxed at call
            // -- out
            out object error,
            out object outcome);

        object GetAttachmentData(string sessionID, string patientID,
            // -- out
            out object matches,
            out object error,
            out object outcome);

        /// <summary>
        /// within and before are ints with no unit in the signature; GetSentIn and GetArrived take
        /// the same pair plus an int appsite.
        /// </summary>
        object GetBookedPatients(string sessionID, int within, int before,
                                            // -- out
                                         out object booked,
           out object error,
           out object outcome);

        /// <summary>
        /// Takes no session id and has no out parameters, so it can only act on state the
        /// implementation holds, and it returns no error or outcome.
        /// </summary>
        void Logout();

        object GetChangedPatientsMR(string sessionID, string DateTimeStartFrom,
            // -- out
            out object PatientsXML,
            out object error,
            out object outcome);
        object GetCodedRecord(string sessionID, int patientID,
            // -- out
            out object CodedRecordXML,
            out object error,
            out object outcome);

        object GetEvents(string sessionID, int patientID, int Days,
            // -- out
            out object EventsXML,
            out object error,
            out object outcome);

        /// <summary>
        /// Differs from Initialize by taking a SupplierID and by returning sessionID as its last
        /// out parameter, so it yields a session id directly, which Initialize does not.
        /// </summary>
        object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID,
            // -- out
            out object CDB,
            out object productName,
            out object version,
            out object loginID,
            out object error,
            out object outcome,
            out object sessionID);

        object GetMedicationIssues(string sessionID, int patientID, int Days,
            // -- out
            out object MedicationIssues,
            out object error,
            out object outcome);

        object GetSentIn(string sessionID, int within, int before, int appsite,
            // -- out
            out object sentin,
            out object error,
            out object outcome);

        object GetArrived(string sessionID, int within, int before, int appsite,
            // -- out
            out object arrived,
            out object error,
            out object outcome);

        /// <summary>
        /// Looks up by a DDSGuid string under an int patient id, whereas GetAttachmentData takes
        /// the patient id as a string.
        /// </summary>
        object GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid,
            // -- out
            out object XMLResult,
            out object error,
            out object outcome);

        object SwapPatient(string SessionId, int PatientId,
            // -- out
            out object error,
            out object outcome);

        /// <summary>
        /// Adds a string PatientId to the parameters of SetAppointmentStatus, placed between the
        /// appointment id and the status.
        /// </summary>
        object SetAppointmentStatusEx(string sessionId, int appointmentID, string PatientId, int status,
            // -- out
            out object error,
            out object outcome);

        object GetAppointmentConfiguration(string sessionID, string startDate, string endDate,
            // -- out
            out object AppointmentConfiguration,
            out object Error,
            out object outcome);

        object GetUserByID(string sessionID, int DBID,
            // -- out
            out object UserDetails,
            out object error,
            out object outcome);

        /// <summary>
        /// Filters by an int appSite, a string slotType and two string dates; GetSlotsForSession
        /// takes an int appointment session id.
        /// </summary>
        object GetAppointmentSessions(string sessionID, int appSite, string slotType, string fromDate, string endDate,
            // -- out
            out object AppointmentSessiosn,
            out object error,
            out object outcome);

        object GetSlotsForSession(string sessionID, int appointmentSessionID,
            // -- out
            out object SlotsForSession,
            out object error,
            out object outcome);

        /// <summary>
        /// slotID is an int while PatientId is a string; the slot comes back through slot,
        /// alongside error and outcome.
        /// </summary>
        object BookAppointment(string sessionID, int slotID, string PatientId, string Reason, string BookedBy, string bookingNote,
            // -- out
            out object slot,
            out object error,
            out object outcome);

        /// <summary>
        /// Identifies the booking by an int slot id and a string patient id, and returns only error
        /// and outcome.
        /// </summary>
        object CancelAppointment(string sessionID, int SlotID, string patientID,
            // -- out
            out object error,
            out object outcome);

        object GetPatientAppointments(string sessionID, string patientID, string startDate, string endDate,
            // -- out
            out object PatientAppointments,
            out object error,
            out object outcome);

        object SetSlotType(string sessionID, int slotID, string newtype, string text,
            // -- out
            out object error,
            out object outcome);
        
    }
}
