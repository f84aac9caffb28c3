using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace AlnoLor
{
    /// <summary>
    /// No values are given explicitly, so members number from 0 in declaration order: Patient is 0,
    /// Unknown is 5 and RefreshPatient is 7. Inserting or reordering members changes any value that
    /// has been stored or passed as a number.
    /// </summary>
    public enum ApiMessageType
    {
        Patient,
        User,
        Rbac,
        Response,
        Error,
        Unknown,
        SwapPatient,
        /// <summary>
        /// Must stay last unless every consumer of the numeric values is updated together.
        /// </summary>
        RefreshPatient // This message is sent when we want to refresh patient data because some data (such as demographics) updated but we are still on the same patient in the same session.
    }

    /// <summary>
    /// Values are implicit and follow declaration order: AppendSlot is 0, UpdateSlot is 10 and
    /// Invalid is 11. Any new action must go after AssignmentListPatientSchedule, which is 13, so
    /// the existing numbers stay the same.
    /// </summary>
    public enum AppointmentsAction
    {
        AppendSlot,
        BookSlot,
        CancelSlot,
        ChangeSlotStatus,
        DeleteSession,
        DeleteSlot,
        InsertSlot,
        MergeSlots,
        SplitSlot,
        UpdateSession,
        UpdateSlot,
        /// <summary>
        /// Invalid is not the last member. PatientSchedule (12) and AssignmentListPatientSchedule
        /// (13) come after it, so code cannot treat Invalid as an upper bound.
        /// </summary>
        Invalid,
        PatientSchedule,
        AssignmentListPatientSchedule
    }

    /// <summary>
    /// This GUID is the interface identity that COM clients bind to. Changing it, or changing any
    /// member signature under it, breaks clients that were built against it. New behaviour is added
    /// as new members with new DispIds, as the V2 methods do.
    /// </summary>
    [Guid("183FEA9F-A262-4a4b-8648-D2B0D0CC5C68")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Description("Dispatch interface for PatientAccess Object")]
    public interface IPatientAccessAltatecWeb
    {
        // Accessor methods for simple class properties
        [DispId(1)]
        string ServerAddress { get; }

        /// <summary>
        /// DispIds are independent of declaration order. CurrentSessionID is 4 but is declared
        /// before CurrentDataBaseName at 3. Late-bound callers use these numbers, so each number
        /// must stay fixed to its member and must not be reused.
        /// </summary>
        [DispId(4)]
        string CurrentSessionID { get; }

        [DispId(3)]
        string CurrentDataBaseName { get; }

        /// <summary>
        /// Like the other methods, this returns the outcome and also sets it through the outcome
        /// out parameter. The session ID it produces is what the sessionID parameter of the later
        /// calls expects.
        /// </summary>
        [DispId(2)]
        object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome);

        /// <summary>
        /// Returns sequence of patients from calling user's preferred list
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="lastPatient">id of patient desired to start from (or 0 to get back from start of sequence)</param>
        /// <param name="number">Number of patients to get back</param>
        /// <param name="Patients">returns xml listing patients - if not patients are found an empty Patients element is returned</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        /// <remarks>When returning IEnumerable&lt;Patient&gt;, a new Patients root element is added around the collection. return
        /// empty collection for no patients worked fine with a regular XML serializer but causes issues with the geniedoc XMLNodeList.Item for an empty &lt;patients /&gt; so 
        /// we set an explicit xmlroot attribute in Patient class</remarks>
        [DispId(5)]
        object GetPatientSequence(string sessionID, int lastPatient, int number, out object Patients, out object error, out object outcome);

        /// <summary>
        /// Returns enumerable of patients changed since given time where time format = DateTime.Now.ToString("yyyyMMddHHmmss")
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="timelastaccessed">A time value representing when the list matches were last accessed</param>
        /// <param name="Patients">returns xml listing patients</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(8)]
        object GetChangedPatients(string sessionID, string timelastaccessed, out object Patients, out object error, out object outcome);

        /// <summary>
        /// Initializes PatientAccess, logsin as calling user and retrieves demographic data on current patient
        /// </summary>
        /// <param name="applicationType">Application type code</param>
        /// <param name="address">IP address of the server</param>
        /// <param name="uci">Unique client id of the application</param>
        /// <param name="volumeGroup">path to access data volume</param>
        /// <param name="databaseName">name of database on server</param>
        /// <param name="CDB">CDB to connect to HTTP or TCP</param>
        /// <param name="productName">Name of Product</param>
        /// <param name="version">Version of Product</param>
        /// <param name="loginID">User Login ID</param>
        /// <param name="error">returns any error that occurs</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(6)]
        object Initialize(int applicationType, string address, string uci, string volumeGroup, string databaseName, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome);

        /// <summary>
        /// Gets patients that match given term
        ///
        /// Needed to know how to decode the match term.
        /// 
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="matchTerm">Encoded NHS Number</param>
        /// <param name="matches">returns list of matching patients</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(7)]
        object GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome);

        /// <summary>
        /// Returns Medical record of selected patient
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="number">Number as DBID of required patient</param>
        /// <param name="MedicalRecord">Medical record of patient</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(9)]
        object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome);

        /// <summary>
        /// Returns Organisation using the organisation cache
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="organisation">returns Organisation</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(10)]
        object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome);

        /// <summary>
        /// Files a reord to a patients medical record.
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="accessPassword">gets worked out from sessionID really</param>
        /// <param name="patientID">The ID of the patient</param>
        /// <param name="xml">Description of what we want to do after data downloaded</param>
        /// <param name="attachmentPath">Unique for this file</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(11)]
        object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome);

        /// <summary>
        /// Returns logged-in user
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="UserDetails">User details (e.g. fullname, login)</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(12)]
        object GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome);

        /// <summary>
        /// Gets patient demographics
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="number">DBID of the patient</param>
        /// <param name="DemographicRecord">DemographicsRecord</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(13)]
        object GetPatientDemographics(string sessionID, int number, out object DemographicRecord, out object error, out object outcome);

        /// <summary>
        /// Gets DBID of the current patient - -1 if no patient selected
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="number">DBID of the patient</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(14)]
        object GetCurrentPatientID(string sessionID, out int number, out object error, out object outcome);

        /// <summary>
        /// Performs simple setting of appointment status (need to know numeric codes)
        /// </summary>
        /// <param name="sessionId">Unique session ID</param>
        /// <param name="appointmentID">Appointment ID</param>
        /// <param name="status">Status</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(15)]
        object SetAppointmentStatus(string sessionId, int appointmentID, int status, out object error, out object outcome);

        /// <summary>
        /// Gets patients attachment data
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="patientID">ID of the patient</param>
        /// <param name="matches">Attachment data</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(16)]
        object GetAttachmentData(string sessionID, string patientID, out object matches, out object error, out object outcome);

        /// <summary>
        /// Gets the currently booked patients 
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="within">Get all bookings that occur after (+) or before (-) the number of minutes given</param>
        /// <param name="before">Get all bookings that occur before (+) or before (-) the number of minutes given</param>
        /// <param name="booked">Returns collection of booked patients</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(17)]
        object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome);

        /// <summary>
        /// Performs logout of user
        /// </summary>
        [DispId(201)]
        void Logout();

        /// <summary>
        /// Takes its start point as a string, unlike GetChangedPatients at DispId 8. The two are
        /// separate members, so each keeps its own DispId and vtable slot.
        /// </summary>
        [DispId(18)]
        object GetChangedPatientsMR(string sessionID, string DateTimeStartFrom, out object PatientsXML, out object error, out object outcome);

        [DispId(19)]
        object GetCodedRecord(string sessionID, int patientID, out object CodedRecordXML, out object error, out object outcome);

        [DispId(20)]
        object GetEvents(string sessionID, int patientID, int Days, out object EventsXML, out object error, out object outcome);

        /// <summary>
        /// Takes the same arguments as Initialize plus SupplierID, and also returns the session ID.
        /// Initialize at DispId 6 stays unchanged for existing callers.
        /// </summary>
        [DispId(21)]
        object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID);

        [DispId(22)]
        object GetMedicationIssues(string sessionID, int patientID, int Days, out object MedicationIssues, out object error, out object outcome);

        [DispId(23)]
        object GetSentIn(string sessionID, int within, int before, int appsite, out object sentin, out object error, out object outcome);

        [DispId(24)]
        object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome);

        /// <summary>
        /// The first parameter is a session ID, passed the same way as the sessionID argument of
        /// the other calls.
        /// </summary>
        [DispId(25)]
        object GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome);

        /// <summary>
        /// These are ref, not out. Callers must pass initialized variants in, and the marshalled
        /// direction differs from the out-based methods, so switching between ref and out is a
        /// breaking signature change.
        /// </summary>
        [DispId(26)]
        object GetAttachments(string SessionID, int PatientID, ref object Matches, ref object Error, ref object Outcome);

        /// <summary>
        /// Allows a new patient to be swapped to.
        /// </summary>
        [DispId(27)]
        object SwapPatient(string SessionId, int PatientId, out object error, out object outcome);

        /// <summary>
        /// Has the same parameter shape as GetPatientSearches at DispId 38, but they are separate
        /// members. Each has its own DispId and vtable slot and must be kept separately.
        /// </summary>
        [DispId(28)]
        object GetPatients(string SessionId, string SearchGuid, string Site, string ReportType, out object PatientList, out object Error, out object Outcome);

        /// <summary>
        /// Performs simple setting of appointment status (need to know numeric codes)
        /// </summary>
        /// <param name="sessionId">Unique session ID</param>
        /// <param name="appointmentID">Appointment ID</param>
        /// <param name="PatientId">Patient ID</param>
        /// <param name="status">Status</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(29)]
        object SetAppointmentStatusEx(string sessionId, int appointmentID, string PatientId, int status, out object error, out object outcome);

        /// <summary>
        /// Gets appointment sessions and scheduling columns for all provider sites
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="startDate">Start Date; if blank ToDay</param>
        /// <param name="endDate">End Date; if blank ToDay</param>
        /// <param name="AppointmentConfiguration">Returns list of appointment sessions</param>
        /// <param name="Error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(30)]
        object GetAppointmentConfiguration(string sessionID, string startDate, string endDate, out object AppointmentConfiguration, out object Error, out object outcome);

        /// <summary>
        /// Gets user data.
        /// 
        /// Note we dodnt have GetUser - hence this is what its used instead.
        /// 
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="DBID">DBID of the user</param>
        /// <param name="UserDetails">UserDetails</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(31)]
        object GetUserByID(string sessionID, int DBID, out object UserDetails, out object error, out object outcome);

        /// <summary>
        /// The appointment session view.
        /// 
        /// This is the first overview view of the scheduling functionality - this effectively displays a calendar - appointment sessions are assigned to a specific day with a specific slot type, for e.g. - The slot has a location and a room.
        /// 
        /// This information isnt really accessible otherwise.
        /// 
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="appSite">The localiser returned from the appointment configuration call</param>
        /// <param name="slotType">Filter by slot type</param>
        /// <param name="fromDate">Range from</param>
        /// <param name="endDate">Range end</param>
        /// <param name="AppointmentSessiosn">Appointment details for the session</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(32)]
        object GetAppointmentSessions(string sessionID, int appSite, string slotType, string fromDate, string endDate, out object AppointmentSessiosn, out object error, out object outcome);

        /// <summary>
        /// Use the 'session appointment' view to retrieve slots for a session.
        /// 
        /// This shows us all the appointment slots within a one session.
        /// 
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="appointmentSessionID">The appointment session ID</param>
        /// <param name="SlotsForSession">Slots for the appointment session</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(33)]
        object GetSlotsForSession(string sessionID, int appointmentSessionID, out object SlotsForSession, out object error, out object outcome);

        /// <summary>
        /// Book an appointment
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="slotID">The ID of the slot</param>
        /// <param name="PatientId">The ID of the patient</param>
        /// <param name="Reason">Reason for the booking</param>
        /// <param name="BookedBy">Who booked the appointment</param>
        /// <param name="bookingNote">Note for the booking</param>
        /// <param name="slot">Booked slot</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(34)]
        object BookAppointment(string sessionID, int slotID, string PatientId, string Reason, string BookedBy, string bookingNote, out object slot, out object error, out object outcome);

        /// <summary>
        /// Cancel an appointment
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="SlotID">The ID of the slot</param>
        /// <param name="patientID">The ID of the patient</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(35)]
        object CancelAppointment(string sessionID, int SlotID, string patientID, out object error, out object outcome);

        /// <summary>
        /// This retrieves all appointments for a patient.
        /// 
        /// The patient needs selecting in the UI first.
        /// 
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="patientID">The ID of the patient</param>
        /// <param name="startDate">The appointment slot has a start* and end date time property - so it can be across multipte days</param>
        /// <param name="endDate">End of the date range</param>
        /// <param name="PatientAppointments">All the appointments for this patient</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(36)]
        object GetPatientAppointments(string sessionID, string patientID, string startDate, string endDate, out object PatientAppointments, out object error, out object outcome);

        /// <summary>
        /// Used for changing an appointment 'type' - like GP Face to Face
        /// </summary>
        /// <param name="sessionID">Unique session ID</param>
        /// <param name="slotID">The ID of the slot</param>
        /// <param name="newtype">Appointment type</param>
        /// <param name="text">not actually used</param>
        /// <param name="error">returns any processing error</param>
        /// <param name="outcome">returns outcome either 'success' 'nosearch' 'British_English_Only' 'error'</param>
        /// <returns>outcome</returns>
        [DispId(37)]
        object SetSlotType(string sessionID, int slotID, string newtype, string text, out object error, out object outcome);

        /// <summary>
        /// Parameters are listed one per line, but the order is still the COM signature. Reordering
        /// them breaks binary compatibility, just as reordering members does.
        /// </summary>
        [DispId(38)]
        object GetPatientSearches(
            string sessionId,
            string GUID,
            string site,
            string reportType,
            out object patientList,
            out object error,
            out object outcome
        );

        /// <summary>
        /// The V2 members from here on extend the contract under new DispIds. The earlier members
        /// they parallel keep their signatures and numbers, so existing clients go on working.
        /// </summary>
        [DispId(39)]
        object GetOrganisationV2(string sessionID, out object organisation, out object error, out object outcome);

        /// <summary>
        /// Same inputs as GetSlotsForSession at DispId 33. The two are distinct entry points with
        /// their own DispIds.
        /// </summary>
        [DispId(40)]
        object GetSlotsForSessionV2(string sessionID, int appointmentSessionID, out object slotsForSession, out object error, out object outcome);

        /// <summary>
        /// Returns the affected slot through slotInfo. SetSlotNotes at DispId 43's neighbour,
        /// DispId 42, has the same shape but is a separate member.
        /// </summary>
        [DispId(41)]
        object AddSlotComment(string sessionId, int slotId, string comment, out object slotInfo, out object error, out object outcome);

        [DispId(42)]
        object SetSlotNotes(string sessionId, int slotId, string notes, out object slotInfo, out object error, out object outcome);

        /// <summary>
        /// Same parameters as GetBookedPatients at DispId 17. The older member stays as it is for
        /// callers bound to it.
        /// </summary>
        [DispId(43)]
        object GetBookedPatientsV2(string sessionID, int within, int before, out object booked, out object error, out object outcome);

        /// <summary>
        /// The declaration is wrapped over two lines, but it is still a single signature. Outcome
        /// remains the last out parameter, as in GetPatientAppointments.
        /// </summary>
        [DispId(44)]
        object GetPatientAppointmentsV2(string sessionID, string patientID, string startDate, string endDate, out object PatientAppointments, out object error,
            out object outcome);

        /// <summary>
        /// Keeps ref parameters like GetAttachments at DispId 26. Callers must pass initialized
        /// variants for matches, error and outcome.
        /// </summary>
        [DispId(45)]
        object GetAttachmentsV2(string sessionId, int patientId, ref object matches, ref object error, ref object outcome);

        /// <summary>
        /// Mirrors GetBase64AttachmentData at DispId 25 with camel-case parameter names. Late-bound
        /// callers that pass arguments by name see these names.
        /// </summary>
        [DispId(46)]
        object GetBase64AttachmentDataV2(string currentSessionId, int patientId, string ddsGuid, out object xmlResult, out object error, out object outcome);
    }
}
