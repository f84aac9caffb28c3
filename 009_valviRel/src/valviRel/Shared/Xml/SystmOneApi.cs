using System;
using System.Xml.Serialization;

namespace valviRel.Shared.Xml
{
    // The SystmOne client integration requests and replies that only the principal system sends
    // and reads (the record types stand in 008's SystmOneRecord.cs). Each request names its
    // Function, which the reply echoes. Only the members the callers use are here.

    [XmlRoot("ClientIntegrationRequest")]
    public class GetFunctionsRequest : ClientIntegrationRequest
    {
        public GetFunctionsRequest() { Function = "GetFunctions"; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class GetFunctionsResponse : ClientIntegrationResponse
    {
        /// <summary>The device id SystmOne knows this client by.</summary>
        public string DeviceID { get; set; }
        [XmlArrayItem("Function")]
        public string[] Response { get; set; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class ClientIntegrationErrorResponse : ClientIntegrationResponse
    {
        public string DeviceID { get; set; }
        public ClientIntegrationErrorResponseResponse Response { get; set; }
    }

    public class ClientIntegrationErrorResponseResponse
    {
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The reply of a request that returns nothing but success.
    /// </summary>
    [XmlRoot("ClientIntegrationResponse")]
    public class EmptyResponse : ClientIntegrationResponse
    {
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class GetXSDFilesRequest : ClientIntegrationRequest
    {
        public GetXSDFilesRequest() { Function = "GetXSDFiles"; }
        public GetXSDFilesRequestParams FunctionParameters { get; set; } = new GetXSDFilesRequestParams();
    }

    public class GetXSDFilesRequestParams
    {
        public string Path { get; set; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class GetXSDFilesResponse : ClientIntegrationResponse
    {
        public GetXSDFilesResponseResponse Response { get; set; }
    }

    public class GetXSDFilesResponseResponse
    {
        [XmlElement("XSD")]
        public GetXSDFilesResponseXSD[] XSD { get; set; }
    }

    public class GetXSDFilesResponseXSD
    {
        public string Function { get; set; }
        public string Result { get; set; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class GetOrganisationMetadataRequest : ClientIntegrationRequest
    {
        public GetOrganisationMetadataRequest() { Function = "GetOrganisationMetadata"; }
        public GetOrganisationMetadataFunctionParameters FunctionParameters { get; set; }
    }

    public class GetOrganisationMetadataFunctionParameters
    {
        /// <summary>Present (empty) to ask for the logged-on user only.</summary>
        public string LoggedOnUserOnly { get; set; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class GetOrganisationMetaDataResponse : ClientIntegrationResponse
    {
        public GetOrganisationMetaDataResponseResponse Response { get; set; }
    }

    public class GetOrganisationMetaDataResponseResponse
    {
        [XmlElement("Site")]
        public ClientIntegrationResponseResponseSite[] Site { get; set; }
        [XmlElement("User")]
        public ClientIntegrationResponseResponseUser[] User { get; set; }
        [XmlElement("SlotType")]
        public string[] SlotType { get; set; }
        [XmlElement("ClinicType")]
        public string[] ClinicType { get; set; }
    }

    public class ClientIntegrationResponseResponseSite
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Telephone { get; set; }
        public ClientIntegrationResponseResponseDemographicsAddress Address { get; set; }
    }

    public class ClientIntegrationResponseResponseUser
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string NationalID { get; set; }
        public string UserName { get; set; }
        public string Role { get; set; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class PatientSearchRequest : ClientIntegrationRequest
    {
        public PatientSearchRequest() { Function = "PatientSearch"; }
        public PatientSearchRequestParams FunctionParameters { get; set; }
    }

    public class PatientSearchRequestParams
    {
        public string FirstName { get; set; }
        public string Surname { get; set; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class PatientSearchResponse : ClientIntegrationResponse
    {
        [XmlArrayItem("Result")]
        public PatientSearchResponsResult[] Response { get; set; }
    }

    /// <summary>
    /// Who the request is about: the NHS number, or the SystmOne pseudo number when there is none.
    /// </summary>
    public class FunctionParametersIdentity
    {
        public string NhsNumber { get; set; }
        public string PseudoNumber { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersIdentity
    {
        public string NHSNumber { get; set; }
        public string PseudoNumber { get; set; }
    }

    /// <summary>Present (empty) to keep the patient record open after the request.</summary>
    public class ClientIntegrationRequestFunctionParametersLeaveRecordOpen
    {
    }

    /// <summary>
    /// The parts of the record to return: each present (empty) element asks for its part.
    /// </summary>
    public class FunctionParametersFilter
    {
        public object Demographics { get; set; }
        public object ClinicalCodes { get; set; }
        public object Vaccinations { get; set; }
        public object Sensitivities { get; set; }
        public object Medication { get; set; }
        public object Activity { get; set; }
        public object Results { get; set; }
        public object Narrative { get; set; }
        public object Attachments { get; set; }
        public object Letters { get; set; }
        public DateTime? MaxEffectiveDate { get; set; }
        public DateTime? MaxEntryDate { get; set; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class GetPatientRecordRequest : ClientIntegrationRequest
    {
        public GetPatientRecordRequest() { Function = "GetPatientRecord"; }
        public GetPatientRecordRequestParams FunctionParameters { get; set; } = new GetPatientRecordRequestParams();
    }

    public class GetPatientRecordRequestParams
    {
        public FunctionParametersIdentity Identity { get; set; }
        public FunctionParametersFilter Filter { get; set; }
        public ClientIntegrationRequestFunctionParametersLeaveRecordOpen LeaveRecordOpen { get; set; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class GetDocumentRequest : ClientIntegrationRequest
    {
        public GetDocumentRequest() { Function = "GetDocument"; }
        public GetDocumentRequestParams FunctionParameters { get; set; } = new GetDocumentRequestParams();
    }

    public class GetDocumentRequestParams
    {
        public FunctionParametersIdentity Identity { get; set; }
        public string DocumentUid { get; set; }
        public string WriteTo { get; set; }
        public ClientIntegrationRequestFunctionParametersLeaveRecordOpen LeaveRecordOpen { get; set; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class GetDocumentResponse : ClientIntegrationResponse
    {
        public GetDocumentResponseResponse Response { get; set; }
    }

    public class GetDocumentResponseResponse
    {
        /// <summary>Where the document was written.</summary>
        public string DocumentFile { get; set; }
    }

    /// <summary>
    /// A document of an event: read back with its UID and file name, written from a local file
    /// (DocumentPath) or a link (URL).
    /// </summary>
    public class ClientIntegrationRequestFunctionParametersClinicalEventAttachment
    {
        public string DocumentUID { get; set; }
        public string FileName { get; set; }
        public string DocumentPath { get; set; }
        public string URL { get; set; }
        public string Comments { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventLetter
    {
        public string DocumentUID { get; set; }
        public string Type { get; set; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class GetAppointmentSlotsRequest : ClientIntegrationRequest
    {
        public GetAppointmentSlotsRequest() { Function = "GetAppointmentSlots"; }
        public GetAppointmentSlotsRequestParams FunctionParameters { get; set; } = new GetAppointmentSlotsRequestParams();
    }

    public class GetAppointmentSlotsRequestParams
    {
        public DateTime MinDateTime { get; set; }
        public DateTime MaxDateTime { get; set; }
        public string UserName { get; set; }
        public string SiteName { get; set; }
        public string ClinicType { get; set; }
        public string SlotType { get; set; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class GetAppointmentSlotsResponse : ClientIntegrationResponse
    {
        public GetAppointmentSlotsResponseResponse Response { get; set; }
    }

    public class GetAppointmentSlotsResponseResponse
    {
        [XmlElement("Clinic")]
        public AppointmentResponse[] Clinic { get; set; }
    }

    /// <summary>
    /// A clinic (one user at one site) with its slots.
    /// </summary>
    public class AppointmentResponse
    {
        public string UserName { get; set; }
        public string SiteName { get; set; }
        public string ClinicType { get; set; }
        [XmlElement("Slot")]
        public AppointmentSlot[] Slot { get; set; }
    }

    public class AppointmentSlot
    {
        public string DateTimeStart { get; set; }
        public int Duration { get; set; }
        public string SlotType { get; set; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class GetDiaryRequest : ClientIntegrationRequest
    {
        public GetDiaryRequest() { Function = "GetDiary"; }
        public GetDiaryRequestParams FunctionParameters { get; set; } = new GetDiaryRequestParams();
    }

    public class GetDiaryRequestParams
    {
        public DateTime? MinDateTime { get; set; }
        public DateTime? MaxDateTime { get; set; }
        public string UserName { get; set; }
        public string SiteName { get; set; }
        public ClientIntegrationRequestFunctionParametersAppointments Appointments { get; set; }
        public ClientIntegrationRequestFunctionParametersVisits Visits { get; set; }
    }

    /// <summary>Present (empty) to ask for appointments only.</summary>
    public class ClientIntegrationRequestFunctionParametersAppointments
    {
    }

    /// <summary>Present (empty) to ask for visits only.</summary>
    public class ClientIntegrationRequestFunctionParametersVisits
    {
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class GetDiaryResponse : ClientIntegrationResponse
    {
        public GetDiaryResponseResponse Response { get; set; }
    }

    public class GetDiaryResponseResponse
    {
        [XmlElement("Result")]
        public DiaryEntry[] Result { get; set; }
    }

    /// <summary>
    /// One patient in the diary with their booked appointments.
    /// </summary>
    public class DiaryEntry
    {
        public ClientIntegrationResponseResponseIdentity Identity { get; set; }
        public PatientSearchResponsResult Demographics { get; set; }
        [XmlElement("Appointment")]
        public DiaryEntryAppointment[] Appointment { get; set; }
    }

    public class DiaryEntryAppointment
    {
        public string AppointmentUID { get; set; }
        [XmlElement("Clinic")]
        public AppointmentResponse[] Clinic { get; set; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class UpdatePatientRecordRequest : ClientIntegrationRequest
    {
        public UpdatePatientRecordRequest() { Function = "UpdatePatientRecord"; }
        public UpdatePatientRecordRequestParams FunctionParameters { get; set; } = new UpdatePatientRecordRequestParams();
    }

    public class UpdatePatientRecordRequestParams
    {
        public ClientIntegrationRequestFunctionParametersIdentity Identity { get; set; }
        public ClientIntegrationRequestFunctionParametersClinical Clinical { get; set; }
        public ClientIntegrationRequestFunctionParametersNonClinical NonClinical { get; set; }
        public ClientIntegrationRequestFunctionParametersLeaveRecordOpen LeaveRecordOpen { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinical
    {
        [XmlElement("Event")]
        public ClientIntegrationRequestFunctionParametersClinicalEvent Event { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersNonClinical
    {
        public ClientIntegrationRequestFunctionParametersNonClinicalAppointment Appointment { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersNonClinicalAppointment
    {
        public string AppointmentUID { get; set; }
        public string Status { get; set; }
        public ClientIntegrationRequestFunctionParametersNonClinicalAppointmentClinic Clinic { get; set; }
        public string Comments { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersNonClinicalAppointmentClinic
    {
        public string ClinicType { get; set; }
        public string SiteName { get; set; }
        public string UserName { get; set; }
        public ClientIntegrationRequestFunctionParametersNonClinicalAppointmentSlot Slot { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersNonClinicalAppointmentSlot
    {
        public DateTime DateTimeStart { get; set; }
        public string Duration { get; set; }
        public string SlotType { get; set; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class GetCurrentActivityRequest : ClientIntegrationRequest
    {
        public GetCurrentActivityRequest() { Function = "GetCurrentActivity"; }
    }

    [XmlRoot("ClientIntegrationRequest")]
    public class LaunchFunctionalityRequest : ClientIntegrationRequest
    {
        public LaunchFunctionalityRequest() { Function = "LaunchFunctionality"; }
        public LaunchFunctionalityRequestParams FunctionParameters { get; set; }
    }

    public class LaunchFunctionalityRequestParams
    {
        public FunctionParametersIdentity Identity { get; set; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public class GetCurrentActivityResponse : ClientIntegrationResponse
    {
        public GetCurrentActivityResponseResponse Response { get; set; }
    }

    public class GetCurrentActivityResponseResponse
    {
        /// <summary>The patient open in the session; absent when none is.</summary>
        public ClientIntegrationResponseResponseIdentity Identity { get; set; }
    }
}
