using System;

namespace AlnoLor
{
    /// <summary>
    /// Protocol names sent or matched as literal text: outcome codes, XPath locations in EWDS
    /// responses, interop method names and parameter keys. Changing a value changes what goes over
    /// the wire. The paths begin at EWDS, so evaluate them from the document node. Success 1 and
    /// Unsuccessful 3 match the Outcome values written by BuildAppointmentCacheXML.
    /// AppointmentSlotId and SlotId carry the same text.
    /// </summary>
    public sealed class EmPaccConstants
    {
        /// <summary>
        /// The refer to error
        /// </summary>
        public const Int32 ReferToError = (-1);
        /// <summary>
        /// The fail
        /// </summary>
        public const Int32 Fail = 0;
        /// <summary>
        /// The success
        /// </summary>
        public const Int32 Success = 1;
        /// <summary>
        /// The certificate expired
        /// </summary>
        public const Int32 CertificateExpired = 2;
        /// <summary>
        /// The unsuccessful
        /// </summary>
        public const Int32 Unsuccessful = 3;
        /// <summary>
        /// The invalidlogin identifier
        /// </summary>
        public const Int32 InvalidloginID = 4;
        /// <summary>
        /// AccessDenied shares the value 2 with CertificateExpired, and AccessAllowed shares 1 with
        /// Success. A bare code does not say which meaning applies; the context that produced it
        /// does.
        /// </summary>
        public const Int32 AccessDenied = 2;
        public const Int32 AccessAllowed = 1;
        /// <summary>
        /// The outcome path
        /// </summary>
        public const string OutcomePath = @"EWDS/ResponseBody/ResponseMethod/Outcome";
        /// <summary>
        /// The extended detail path
        /// </summary>
        public const string ExtendedDetailPath = @"EWDS/ResponseBody/ResponseMethod/ResponseResult/ExtendedDetail";
        /// <summary>
        /// The success path
        /// </summary>
        public const string SuccessPath = @"EWDS/ResponseBody/ResponseMethod/ResponseResult/Success";
        /// <summary>
        /// The content path
        /// </summary>
        public const string ContentPath = @"EWDS/ResponseBody/ResponseMethod/Content";

        /// <summary>
        /// The get organisation
        /// </summary>
        public const string GetOrganisation = @"Altatec.Interop.PatientAPI.GetOrganisation";
        /// <summary>
        /// The get patient demographics
        /// </summary>
        public const string GetPatientDemographics = @"Altatec.Interop.PatientAPI.GetPatientDemographics";
        /// <summary>
        /// The get medical record
        /// </summary>
        public const string GetMedicalRecord = @"Altatec.Interop.PatientAPI.GetMedicalRecord";
        /// <summary>
        /// The get events
        /// </summary>
        public const string GetEvents = @"Altatec.Interop.PatientAPI.GetEvents";
        /// <summary>
        /// The get attachments
        /// </summary>
        public const string GetAttachments = @"Altatec.Interop.PatientAPI.GetAttachments";
        /// <summary>
        /// The get coded record
        /// </summary>
        public const string GetCodedRecord = @"Altatec.Interop.PatientAPI.GetCodedRecord";
        /// <summary>
        /// The get medication issues
        /// </summary>
        public const string GetMedicationIssues = @"Altatec.Interop.PatientAPI.GetMedicationIssues";
        /// <summary>
        /// The get patient sequence
        /// </summary>
        public const string GetPatientSequence = @"Altatec.Interop.PatientAPI.GetPatientSequence";
        /// <summary>
        /// The get changed patients
        /// </summary>
        public const string GetChangedPatients = @"Altatec.Interop.PatientAPI.GetChangedPatients";
        /// <summary>
        /// The get changed patients mr
        /// </summary>
        public const string GetChangedPatientsMR = @"Altatec.Interop.PatientAPI.GetChangedPatientsMR";
        /// <summary>
        /// The get booked patients
        /// </summary>
        public const string GetBookedPatients = @"Altatec.Interop.PatientAPI.GetBookedPatients";
        /// <summary>
        /// The get arrived patients
        /// </summary>
        public const string GetArrivedPatients = @"Altatec.Interop.PatientAPI.GetArrivedPatients";
        /// <summary>
        /// The get sent in patients
        /// </summary>
        public const string GetSentInPatients = @"Altatec.Interop.PatientAPI.GetSentInPatients";
        /// <summary>
        /// The get current user
        /// </summary>
        public const string GetCurrentUser = @"Altatec.Interop.PatientAPI.GetCurrentUser";
        /// <summary>
        /// The get matched patients
        /// </summary>
        public const string GetMatchedPatients = @"Altatec.Interop.PatientAPI.GetMatchedPatients";
        /// <summary>
        /// The set appointment status
        /// </summary>
        public const string SetAppointmentStatus = "Altatec.Interop.PatientAPI.SetAppointmentStatus";
        /// <summary>
        /// The get list of avaliable organisations
        /// </summary>
        public const string GetListOfAvaliableOrganisations = @"Altatec.Interop.PatientAPI.GetListOfAvaliableOrganisations";
        /// <summary>
        /// The get base64 attachment data
        /// </summary>
        public const string GetBase64AttachmentData = @"Altatec.Interop.PatientAPI.GetBase64AttachmentData";
        /// <summary>
        /// The file record
        /// </summary>
        public const string FileRecord = @"Altatec.Interop.PatientAPI.FileRecord";
        /// <summary>
        /// The authenticate external user
        /// </summary>
        public const string AuthenticateExternalUser = @"Altatec.Interop.PatientAPI.AuthenticateExternalUser";
        /// <summary>
        /// The add API user
        /// </summary>
        public const string AddAPIUser = @"Altatec.Interop.PatientAPI.AddAPIUser";
        /// <summary>
        /// The authenticate admin activation user
        /// </summary>
        public const string AuthenticateAdminActivationUser = @"Altatec.Interop.PatientAPI.AuthenticateAdminActivationUser";

        /// <summary>
        /// The automatic logon
        /// </summary>
        public const string AutoLogon = @"Altatec.Interop.PatientAPI.AutoLogon";

        /// <summary>
        /// The set appointment status ex
        /// </summary>
        public const string SetAppointmentStatusEx = @"Altatec.Interop.PatientAPI.SetAppointmentStatusEx";

        /// <summary>
        /// The get appointment configuration
        /// </summary>
        public const string GetAppointmentConfiguration = @"Altatec.Interop.PatientAPI.GetAppointmentConfiguration";

        /// <summary>
        /// The get user by identifier
        /// </summary>
        public const string GetUserByID = @"Altatec.Interop.PatientAPI.GetUserByID";

        /// <summary>
        /// The get appointment sessions
        /// </summary>
        public const string GetAppointmentSessions = @"Altatec.Interop.PatientAPI.GetAppointmentSessions";

        /// <summary>
        /// The get slots for session
        /// </summary>
        public const string GetSlotsForSession = @"Altatec.Interop.PatientAPI.GetSlotsForSession";

        /// <summary>
        /// The book appointment
        /// </summary>
        public const string BookAppointment = @"Altatec.Interop.PatientAPI.BookAppointment";

        /// <summary>
        /// The cancel appointment
        /// </summary>
        public const string CancelAppointment = @"Altatec.Interop.PatientAPI.CancelAppointment";

        /// <summary>
        /// The get patient appointments
        /// </summary>
        public const string GetPatientAppointments = @"Altatec.Interop.PatientAPI.GetPatientAppointments";

        /// <summary>
        /// The set slot type
        /// </summary>
        public const string SetSlotType = @"Altatec.Interop.PatientAPI.SetSlotType";

        /// <summary>
        /// The get patient searches
        /// </summary>
        public const string GetPatientSearches = @"Altatec.Interop.PatientAPI.GetPatientSearches";

        /// <summary>
        /// The get organisation v2
        /// </summary>
        public const string GetOrganisationV2 = @"Altatec.Interop.PatientAPI.GetOrganisationV2";

        /// <summary>
        /// The get slots for session v2
        /// </summary>
        public const string GetSlotsForSessionV2 = @"Altatec.Interop.PatientAPI.GetSlotsForSessionV2";

        /// <summary>
        /// The add slot comment
        /// </summary>
        public const string AddSlotComment= @"Altatec.Interop.PatientAPI.AddSlotComment";

        /// <summary>
        /// The set slot notes
        /// </summary>
        public const string SetSlotNotes = @"Altatec.Interop.PatientAPI.SetSlotNotes";

        /// <summary>
        /// The get booked patients v2
        /// </summary>
        public const string GetBookedPatientsV2 = @"Altatec.Interop.PatientAPI.GetBookedPatientsV2";

        /// <summary>
        /// The get patient appointments v2
        /// </summary>
        public const string GetPatientAppointmentsV2 = @"Altatec.Interop.PatientAPI.GetPatientAppointmentsV2";

        /// <summary>
        /// The get attachments v2
        /// </summary>
        public const string GetAttachmentsV2 = @"Altatec.Interop.PatientAPI.GetAttachmentsV2";

        /// <summary>
        /// The get base64 attachment data v2
        /// </summary>
        public const string GetBase64AttachmentDataV2 = @"Altatec.Interop.PatientAPI.GetBase64AttachmentDataV2";

        /// <summary>
        /// The swap patient
        /// </summary>
        public const string SwapPatient = @"Altatec.Interop.PatientAPI.SwapPatient";



        /// <summary>
        /// The patient identifier
        /// </summary>
        public const string PatientId = @"PatientNumber";
        /// <summary>
        /// The no of days
        /// </summary>
        public const string NoOfDays = @"NoOfDays";
        /// <summary>
        /// The start identifier
        /// </summary>
        public const string StartId = @"StartId";
        /// <summary>
        /// The batch size
        /// </summary>
        public const string BatchSize = @"BatchSize";
        /// <summary>
        /// From date
        /// </summary>
        public const string FromDate = @"FromDate";
        /// <summary>
        /// The minutes before
        /// </summary>
        public const string MinutesBefore = @"MinutesBefore";
        /// <summary>
        /// The minutes within
        /// </summary>
        public const string MinutesWithin = @"MinutesWithin";
        /// <summary>
        /// The appointment slot identifier
        /// </summary>
        public const string AppointmentSlotId = @"SlotId";
        /// <summary>
        /// The status identifier
        /// </summary>
        public const string StatusId = @"StatusId";
        /// <summary>
        /// The document identifier
        /// </summary>
        public const string DocumentId = @"DocumentId";
        /// <summary>
        /// The attachment path
        /// </summary>
        public const string AttachmentPath = @"AttachmentPath";
        /// <summary>
        /// The attachment file
        /// </summary>
        public const string AttachmentFile = @"AttachmentFile";
        /// <summary>
        /// The external party key
        /// </summary>
        public const string ExternalPartyKey = @"ExternalPartyKey";
        /// <summary>
        /// The validate altatec user
        /// </summary>
        public const string ValidateAltatecUser = "ValidateAltatecUser";
        /// <summary>
        /// The compress
        /// </summary>
        public const string Compress = @"CompressData";
        /// <summary>
        /// The mr XML
        /// </summary>
        public const string MrXml = @"MrXml";
        /// <summary>
        /// The matched terms
        /// </summary>
        public const string MatchedTerms = @"MatchedTerms";
        /// <summary>
        /// The hashed identifier
        /// </summary>
        public const string HashedId = @"HashedId";
        /// <summary>
        /// The user unique identifier
        /// </summary>
        public const string UserGuid = @"UserGuid";
        /// <summary>
        /// Name of the user
        /// </summary>
        public const string UserName = @"username";
        /// <summary>
        /// The user password
        /// </summary>
        public const string UserPassword = @"password";
        /// <summary>
        /// The CDB
        /// </summary>
        public const string CDB = @"cdb";
        /// <summary>
        /// The user in role identifier
        /// </summary>
        public const string UserInRoleId = @"UserInRoleId";

        /// <summary>
        /// The can automatic logon
        /// </summary>
        public const string CanAutoLogon = @"AutoLogon";

        /// <summary>
        /// The booking note
        /// </summary>
        public const string bookingNote = @"BookingNote";

        /// <summary>
        /// The booked by
        /// </summary>
        public const string BookedBy = @"BookedBy";

        /// <summary>
        /// The booking reason
        /// </summary>
        public const string BookingReason = @"BookingReason";

        /// <summary>
        /// The slot identifier
        /// </summary>
        public const string SlotId = @"SlotId";


        /// <summary>
        /// The end date
        /// </summary>
        public const string EndDate = @"EndDate";



        /// <summary>
        /// The slot type
        /// </summary>
        public const string SlotType = @"SlotTypeId";

        /// <summary>
        /// The appointment session identifier
        /// </summary>
        public const string AppointmentSessionId = @"AppointmentSessionId";

        /// <summary>
        /// The application site
        /// </summary>
        public const string AppSite = @"AppSite";

        /// <summary>
        /// The search unique identifier
        /// </summary>
        public const string SearchGuid = @"SearchGuid";

        /// <summary>
        /// The site
        /// </summary>
        public const string Site = @"Site";

        /// <summary>
        /// Type of the report.
        /// </summary>
        public const string ReportType = @"ReportType";

        public const string Notes = "Notes"; 

        public const string Comment = "Comment";
      
    }
}
