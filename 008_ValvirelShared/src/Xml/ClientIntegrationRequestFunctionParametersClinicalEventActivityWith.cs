namespace valviRel.Shared.Xml
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventActivityWith
    {

        [System.Xml.Serialization.XmlEnumAttribute("Nursing Staff")]
        NursingStaff,

        [System.Xml.Serialization.XmlEnumAttribute("Medical Staff")]
        MedicalStaff,

        [System.Xml.Serialization.XmlEnumAttribute("Voluntary Agency")]
        VoluntaryAgency,

        [System.Xml.Serialization.XmlEnumAttribute("Benefits Agency")]
        BenefitsAgency,

        [System.Xml.Serialization.XmlEnumAttribute("Clinical Nurse Specialist")]
        ClinicalNurseSpecialist,

        [System.Xml.Serialization.XmlEnumAttribute("Discharge Team")]
        DischargeTeam,

        Other,

        Relative,

        Parent,

        [System.Xml.Serialization.XmlEnumAttribute("Telephoned Care Plan Review")]
        TelephonedCarePlanReview,

        [System.Xml.Serialization.XmlEnumAttribute("Support Network")]
        SupportNetwork,

        [System.Xml.Serialization.XmlEnumAttribute("Child in Need")]
        ChildinNeed,

        [System.Xml.Serialization.XmlEnumAttribute("Nurse Practitioner")]
        NursePractitioner,

        [System.Xml.Serialization.XmlEnumAttribute("Child Protection")]
        ChildProtection,

        Patient,

        Carer,

        [System.Xml.Serialization.XmlEnumAttribute("Patient Record")]
        PatientRecord,

        [System.Xml.Serialization.XmlEnumAttribute("Other Professional")]
        OtherProfessional,

        GP,
    }
}
