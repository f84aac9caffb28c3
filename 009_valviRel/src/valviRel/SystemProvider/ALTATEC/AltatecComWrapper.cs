/*
 * Implements IAltatecInterface over a single EM_PACC.IPatientAccess_20100519 COM reference, which
 * the caller injects through the constructor. Every member uses that one reference, so all calls
 * on a wrapper reach the same COM object. The wrapper keeps no session state of its own: session
 * IDs come back to callers through out arguments or the CurrentSessionID property, and callers
 * pass them back in as arguments. Because the wrapper depends only on the COM interface type,
 * callers can work against IAltatecInterface and never touch the COM type directly.
 */
namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Adapter from IAltatecInterface to the COM object. Every member forwards its arguments unchanged
    /// and returns the COM result as-is: nothing is validated, converted, retried or cached, so
    /// failures and the out values come straight from the COM side.
    /// </summary>
    public class AltatecComWrapper : IAltatecInterface
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, so this reference is the only state
        /// any member reads.
        /// </summary>
        private readonly EM_PACC.IPatientAccess_20100519 _comAccessClass;
        /// <summary>
        /// The argument is stored without a null check. A null reference is accepted here and fails
        /// with a NullReferenceException only when a property or method is first used.
        /// </summary>
        public AltatecComWrapper(EM_PACC.IPatientAccess_20100519 comAccessClass)
        {
            _comAccessClass = comAccessClass;
        }
        /// <summary>
        /// Expression-bodied, so each read asks the COM object again instead of returning a value
        /// captured at construction. This property, CurrentSessionID and CurrentDataBaseName all
        /// give the COM object's value at the moment of the read.
        /// </summary>
        public string ServerAddress => _comAccessClass.ServerAddress;
        /// <summary>
        /// Read from the COM object, not from a sessionID that Logon or InitializeWithID returned
        /// earlier through an out argument; the wrapper does nothing to keep the two in step.
        /// </summary>
        public string CurrentSessionID => _comAccessClass.CurrentSessionID;

        public string CurrentDataBaseName => _comAccessClass.CurrentDataBaseName;

        /// <summary>
        /// The out arguments are passed straight on as out arguments of the COM call. That
        /// satisfies C#'s rule that out parameters be assigned before return, so the wrapper never
        /// writes defaults of its own.
        /// </summary>
        public object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome)
        {
            return _comAccessClass.Logon(loginID, userName, password, out sessionID, out error, out outcome);
        }

        /// <summary>
        /// lastPatient and number are not range-checked, so zero or negative values reach the COM
        /// call unchanged.
        /// </summary>
        public object GetPatientSequence(string sessionID, int lastPatient, int number, out object Patients, out object error, out object outcome)
        {
            return _comAccessClass.GetPatientSequence(sessionID, lastPatient, number, out Patients, out error, out outcome);
        }

        /// <summary>
        /// timelastaccessed is a string that is neither parsed nor formatted here, so it must
        /// already be in whatever form the COM method accepts.
        /// </summary>
        public object GetChangedPatients(string sessionID, string timelastaccessed, out object Patients, out object error, out object outcome)
        {
            return _comAccessClass.GetChangedPatients(sessionID, timelastaccessed, out Patients, out error, out outcome);
        }

        /// <summary>
        /// Unlike InitializeWithID, this method takes no SupplierID and returns no sessionID out
        /// value. Its other inputs and outs line up with that method in the same order.
        /// </summary>
        public object Initialize(int applicationType, string address, string uci, string volumeGroup, string databaseName, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome)
        {
            return _comAccessClass.Initialize(applicationType, address, uci, volumeGroup, databaseName, out CDB, out productName, out version, out loginID, out error, out outcome);
        }
        public object GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome)
        {
            return _comAccessClass.GetMatchedPatient(sessionID, matchTerm, out matches, out error, out outcome);
        }

        public object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome)
        {
            return _comAccessClass.GetMedicalRecord(sessionID, number, out MedicalRecord, out error, out outcome);
        }

        public object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome)
        {
            return _comAccessClass.GetOrganisation(sessionID, out organisation, out error, out outcome);
        }

        public object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome)
        {
            return _comAccessClass.FileRecord(sessionID, accessPassword, patientID, xml, attachmentPath, out error, out outcome);
        }

        public object GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome)
        {
            return _comAccessClass.GetCurrentUser(sessionID, out UserDetails, out error, out outcome);
        }

        public object GetPatientDemographics(string sessionID, int number, out object DemographicRecord, out object error, out object outcome)
        {
            return _comAccessClass.GetPatientDemographics(sessionID, number, out DemographicRecord, out error, out outcome);
        }

        /// <summary>
        /// This is the only method here whose result out argument is typed int rather than object,
        /// so callers get the number without a cast or unboxing.
        /// </summary>
        public object GetCurrentPatientID(string sessionID, out int number, out object error, out object outcome)
        {
            return _comAccessClass.GetCurrentPatientID(sessionID, out number, out error, out outcome);
        }

        /// <summary>
        /// Identifies the target by an int appointmentID, whereas SetAppointmentStatusEx takes a
        /// slotId together with a string PatientId.
        /// </summary>
        public object SetAppointmentStatus(string sessionId, int appointmentID, int status, out object error, out object outcome)
        {
            return _comAccessClass.SetAppointmentStatus(sessionId, appointmentID, status, out error, out outcome);
        }

        public object GetAttachmentData(string sessionID, string patientID, out object matches, out object error, out object outcome)
        {
            return _comAccessClass.GetAttachmentData(sessionID, patientID, out matches, out error, out outcome);
        }

        public object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome)
        {
            return _comAccessClass.GetBookedPatients(sessionID, within, before, out booked, out error, out outcome);
        }

        /// <summary>
        /// Has no return value and no error or outcome outs, so any failure from the COM call can
        /// reach the caller only as an exception.
        /// </summary>
        public void Logout()
        {
            _comAccessClass.Logout();
        }

        /// <summary>
        /// Like GetChangedPatients, the start point is passed as a string that is not parsed or
        /// validated here.
        /// </summary>
        public object GetChangedPatientsMR(string sessionID, string DateTimeStartFrom, out object PatientsXML, out object error, out object outcome)
        {
            return _comAccessClass.GetChangedPatientsMR(sessionID, DateTimeStartFrom, out PatientsXML, out error, out outcome);
        }

        /// <summary>
        /// patientID is an int here, as in GetEvents and GetMedicationIssues, while
        /// GetAttachmentData, CancelAppointment and GetPatientAppointments take it as a string. The
        /// wrapper converts neither form, so callers must pass the type each COM method declares.
        /// </summary>
        public object GetCodedRecord(string sessionID, int patientID, out object CodedRecordXML, out object error, out object outcome)
        {
            return _comAccessClass.GetCodedRecord(sessionID, patientID, out CodedRecordXML, out error, out outcome);
        }

        public object GetEvents(string sessionID, int patientID, int Days, out object EventsXML, out object error, out object outcome)
        {
            return _comAccessClass.GetEvents(sessionID, patientID, Days, out EventsXML, out error, out outcome);
        }

        /// <summary>
        /// Adds SupplierID as the last input and sessionID as the last out argument, keeping the
        /// COM signature's order so each positional out binds to the matching COM slot.
        /// </summary>
        public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
        {
            return _comAccessClass.InitializeWithID(applicationType, address, uci, volumeGroup, databaseName, SupplierID, out CDB, out productName, out version, out loginID, out error, out outcome, out sessionID);
        }

        public object GetMedicationIssues(string sessionID, int patientID, int Days, out object MedicationIssues, out object error, out object outcome)
        {
            return _comAccessClass.GetMedicationIssues(sessionID, patientID, Days, out MedicationIssues, out error, out outcome);
        }

        public object GetSentIn(string sessionID, int within, int before, int appsite, out object sentin, out object error, out object outcome)
        {
            return _comAccessClass.GetSentIn(sessionID, within, before, appsite, out sentin, out error, out outcome);
        }

        public object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome)
        {
            return _comAccessClass.GetArrived(sessionID, within, before, appsite, out arrived, out error, out outcome);
        }

        /// <summary>
        /// Inside this method, the parameter named CurrentSessionID hides the property of the same
        /// name. The caller's argument, not the COM object's CurrentSessionID, is what gets
        /// forwarded.
        /// </summary>
        public object GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome)
        {
            return _comAccessClass.GetBase64AttachmentData(CurrentSessionID, patientID, DDSGuid, out XMLResult, out error, out outcome);
        }

        public object SwapPatient(string SessionId, int PatientId, out object error, out object outcome)
        {
            return _comAccessClass.SwapPatient(SessionId, PatientId, out error, out outcome);
        }

        public object SetAppointmentStatusEx(string sessionId, int slotId, string PatientId, int status, out object error, out object outcome)
        {
            return _comAccessClass.SetAppointmentStatusEx(sessionId, slotId, PatientId, status, out error, out outcome);
        }

        /// <summary>
        /// The capitalized Error binds by position to the COM call's error out slot, just as the
        /// lowercase error does elsewhere. The start and end dates are plain strings passed through
        /// unparsed.
        /// </summary>
        public object GetAppointmentConfiguration(string sessionID, string startDate, string endDate, out object AppointmentConfiguration, out object Error, out object outcome)
        {
            return _comAccessClass.GetAppointmentConfiguration(sessionID, startDate, endDate, out AppointmentConfiguration, out Error, out outcome);
        }

        public object GetUserByID(string sessionID, int DBID, out object UserDetails, out object error, out object outcome)
        {
            return _comAccessClass.GetUserByID(sessionID, DBID, out UserDetails, out error, out outcome);
        }

        /// <summary>
        /// appSite, slotType and the two date strings go through unchanged, so filtering by site,
        /// type or range happens entirely on the COM side.
        /// </summary>
        public object GetAppointmentSessions(string sessionID, int appSite, string slotType, string fromDate, string endDate, out object AppointmentSessiosn, out object error, out object outcome)
        {
            return _comAccessClass.GetAppointmentSessions(sessionID, appSite, slotType, fromDate, endDate, out AppointmentSessiosn, out error, out outcome);
        }

        public object GetSlotsForSession(string sessionID, int appointmentSessionID, out object SlotsForSession, out object error, out object outcome)
        {
            return _comAccessClass.GetSlotsForSession(sessionID, appointmentSessionID, out SlotsForSession, out error, out outcome);
        }

        /// <summary>
        /// Any null string among PatientId, Reason, BookedBy and bookingNote reaches the COM call
        /// as null, because the wrapper substitutes no empty values.
        /// </summary>
        public object BookAppointment(string sessionID, int slotID, string PatientId, string Reason, string BookedBy, string bookingNote, out object slot, out object error, out object outcome)
        {
            return _comAccessClass.BookAppointment(sessionID, slotID, PatientId, Reason, BookedBy, bookingNote, out slot, out error, out outcome);
        }

        /// <summary>
        /// Note the mixed key types: SlotID is an int while patientID is a string, and both are
        /// forwarded as given.
        /// </summary>
        public object CancelAppointment(string sessionID, int SlotID, string patientID, out object error, out object outcome)
        {
            return _comAccessClass.CancelAppointment(sessionID, SlotID, patientID, out error, out outcome);
        }

        public object GetPatientAppointments(string sessionID, string patientID, string startDate, string endDate, out object PatientAppointments, out object error, out object outcome)
        {
            return _comAccessClass.GetPatientAppointments(sessionID, patientID, startDate, endDate, out PatientAppointments, out error, out outcome);
        }

        /// <summary>
        /// newtype and text are forwarded as given; only error and outcome come back, with no
        /// updated slot value.
        /// </summary>
        public object SetSlotType(string sessionID, int slotID, string newtype, string text, out object error, out object outcome)
        {
            return _comAccessClass.SetSlotType(sessionID, slotID, newtype, text, out error, out outcome);
        }
    }
}
