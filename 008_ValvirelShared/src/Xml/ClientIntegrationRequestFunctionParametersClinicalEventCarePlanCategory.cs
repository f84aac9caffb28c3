namespace valviRel.Shared.Xml
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventCarePlanCategory
    {

        Accidents,

        Assessment,

        [System.Xml.Serialization.XmlEnumAttribute("Aural Care")]
        AuralCare,

        Bathing,

        Behaviour,

        [System.Xml.Serialization.XmlEnumAttribute("Blood Pressure Monitoring")]
        BloodPressureMonitoring,

        Cancer,

        [System.Xml.Serialization.XmlEnumAttribute("Bowel Care")]
        BowelCare,

        [System.Xml.Serialization.XmlEnumAttribute("Care of Hickman or PICC line")]
        CareofHickmanorPICCline,

        [System.Xml.Serialization.XmlEnumAttribute("Cardiac Conditions")]
        CardiacConditions,

        [System.Xml.Serialization.XmlEnumAttribute("Bladder Care")]
        BladderCare,

        [System.Xml.Serialization.XmlEnumAttribute("Care Of P.E.G. tube")]
        CareOfPEGtube,

        Communication,

        [System.Xml.Serialization.XmlEnumAttribute("Continence Assessment")]
        ContinenceAssessment,

        Diabetes,

        Injection,

        Gynaecological,

        Miscellaneous,

        Other,

        [System.Xml.Serialization.XmlEnumAttribute("Personal Hygeine")]
        PersonalHygeine,

        [System.Xml.Serialization.XmlEnumAttribute("Symptom Control")]
        SymptomControl,

        [System.Xml.Serialization.XmlEnumAttribute("Support For Carers")]
        SupportForCarers,

        [System.Xml.Serialization.XmlEnumAttribute("Speech Promotion Therapy")]
        SpeechPromotionTherapy,

        [System.Xml.Serialization.XmlEnumAttribute("Wound Care")]
        WoundCare,

        Venepuncture,
    }
}
