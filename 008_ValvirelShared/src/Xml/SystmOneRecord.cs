using System;
using System.Xml.Serialization;

namespace valviRel.Shared.Xml
{
    // The SystmOne client integration messages: each request and each reply is one
    // ClientIntegrationRequest / ClientIntegrationResponse document. Only the members the callers
    // read or write are here.

    [XmlRoot("ClientIntegrationRequest")]
    public abstract class ClientIntegrationRequest
    {
        public string Function { get; set; }
        public decimal FunctionVersion { get; set; }
        public string APIKey { get; set; }
        public string RequestUID { get; set; }
        public string DeviceID { get; set; }
        public string DeviceVersion { get; set; }
    }

    [XmlRoot("ClientIntegrationResponse")]
    public abstract class ClientIntegrationResponse
    {
        public string Function { get; set; }
        public string RequestUID { get; set; }
    }

    /// <summary>
    /// The reply to GetPatientRecord: demographics, identity and the clinical events.
    /// </summary>
    [XmlRoot("ClientIntegrationResponse")]
    public class GetPatientRecordResponse : ClientIntegrationResponse
    {
        public GetPatientRecordResponseResponse Response { get; set; }
    }

    public class GetPatientRecordResponseResponse
    {
        public ClientIntegrationResponseResponseIdentity Identity { get; set; }
        public ClientIntegrationResponseResponseDemographics Demographics { get; set; }
        public ClientIntegrationResponseResponseClinical Clinical { get; set; }
    }

    public class ClientIntegrationResponseResponseIdentity
    {
        public string NHSNumber { get; set; }
        public string PseudoNumber { get; set; }
    }

    public class ClientIntegrationResponseResponseDemographics
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string KnownAs { get; set; }
        public string Sex { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime DateOfBirth { get; set; }
        [XmlIgnore]
        public bool DateOfBirthSpecified { get; set; }
        public string EmailAddress { get; set; }
        public string MobileTelephone { get; set; }
        public string HomeTelephone { get; set; }
        public string WorkTelephone { get; set; }
        public string SMSConsent { get; set; }
        public ClientIntegrationResponseResponseDemographicsAddress Address { get; set; }
    }

    public class ClientIntegrationResponseResponseDemographicsAddress
    {
        public string HouseName { get; set; }
        public string HouseNumber { get; set; }
        public string Road { get; set; }
        public string Locality { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string Postcode { get; set; }
    }

    /// <summary>
    /// One patient found by a patient search.
    /// </summary>
    public class PatientSearchResponsResult
    {
        public ClientIntegrationResponseResponseIdentity Identity { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Sex { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime DateOfBirth { get; set; }
        [XmlIgnore]
        public bool DateOfBirthSpecified { get; set; }
        public ClientIntegrationResponseResponseDemographicsAddress Address { get; set; }
    }

    public class ClientIntegrationResponseResponseClinical
    {
        [XmlElement("Event")]
        public ClientIntegrationRequestFunctionParametersClinicalEvent[] Event { get; set; }
    }

    /// <summary>
    /// A clinical event: when and by whom, with its codes, medication, sensitivities,
    /// vaccinations, reports and narrative.
    /// </summary>
    public class ClientIntegrationRequestFunctionParametersClinicalEvent
    {
        public DateTime DateTime { get; set; }
        [XmlIgnore]
        public bool DateTimeSpecified { get; set; }
        public string DoneBy { get; set; }
        [XmlElement("ClinicalCode")]
        public ClientIntegrationRequestFunctionParametersClinicalEventClinicalCode[] ClinicalCode { get; set; }
        [XmlElement("Medication")]
        public ClientIntegrationRequestFunctionParametersClinicalEventMedication[] Medication { get; set; }
        [XmlElement("RepeatMedication")]
        public ClientIntegrationRequestFunctionParametersClinicalEventRepeatMedication[] RepeatMedication { get; set; }
        [XmlElement("DrugSensitivity")]
        public ClientIntegrationRequestFunctionParametersClinicalEventDrugSensitivity[] DrugSensitivity { get; set; }
        [XmlElement("Vaccination")]
        public ClientIntegrationRequestFunctionParametersClinicalEventVaccination[] Vaccination { get; set; }
        [XmlElement("Report")]
        public ClientIntegrationRequestFunctionParametersClinicalEventReport[] Report { get; set; }
        [XmlElement("Narrative")]
        public ClientIntegrationRequestFunctionParametersClinicalEventNarrative[] Narrative { get; set; }
        [XmlElement("Attachment")]
        public ClientIntegrationRequestFunctionParametersClinicalEventAttachment[] Attachment { get; set; }
        [XmlElement("Letter")]
        public ClientIntegrationRequestFunctionParametersClinicalEventLetter[] Letter { get; set; }
        /// <summary>How the consultation took place ("Face to face", "Telephone").</summary>
        public string Method { get; set; }
        [XmlIgnore]
        public bool MethodSpecified { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventClinicalCode
    {
        public ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode Code { get; set; }
        public string FreeText { get; set; }
        public double? Value { get; set; }
        public string Units { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeComparator? Comparator { get; set; }
        public string Allergy { get; set; }
        public string ProblemUID { get; set; }
        public string LinkedProblemUID { get; set; }
        public string ProblemSeverity { get; set; }
        public DateTime? ProblemEndDate { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode
    {
        public string Code { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCodeScheme Scheme { get; set; }
        public string Term { get; set; }
    }

    /// <summary>
    /// An acute prescription, or an issue of a repeat when RepeatIssue is present.
    /// </summary>
    public class ClientIntegrationRequestFunctionParametersClinicalEventMedication
    {
        public ClientIntegrationRequestFunctionParametersClinicalEventMedicationDrug Drug { get; set; }
        public string Dose { get; set; }
        public string Quantity { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string IssueDurationDays { get; set; }
        public bool? IsEnded { get; set; }
        public string RepeatIssue { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventMedicationDrug
    {
        public string ProductID { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventDrugScheme Scheme { get; set; }
        public string Name { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventRepeatMedication
    {
        public ClientIntegrationRequestFunctionParametersClinicalEventRepeatMedicationDrug Drug { get; set; }
        public string Dose { get; set; }
        public string Quantity { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string LastIssueDate { get; set; }
        public string IssueDurationDays { get; set; }
        public string NumberOfIssues { get; set; }
        public string MaxIssues { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventRepeatMedicationDrug
    {
        public string ProductID { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventDrugScheme Scheme { get; set; }
        public string Name { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventDrugSensitivity
    {
        public ClientIntegrationRequestFunctionParametersClinicalEventDrugSensitivityDrug Drug { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventDrugSensitivityIngredient Ingredient { get; set; }
        public string FreeText { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventDrugSensitivityDrug
    {
        public string ProductID { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventDrugScheme Scheme { get; set; }
        public string Name { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventDrugSensitivityIngredient
    {
        public string IngredientID { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventDrugScheme Scheme { get; set; }
        public string Details { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventVaccination
    {
        public string Name { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventVaccinationPartType PartType { get; set; }
        public string Dosage { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventReport
    {
        public string BatteryHeaders { get; set; }
        public ClientIntegrationRequestFunctionParametersClinicalEventReportResult Result { get; set; }
        public string Comments { get; set; }
    }

    public class ClientIntegrationRequestFunctionParametersClinicalEventNarrative
    {
        [XmlElement("Line")]
        public string[] Line { get; set; }
    }
}
