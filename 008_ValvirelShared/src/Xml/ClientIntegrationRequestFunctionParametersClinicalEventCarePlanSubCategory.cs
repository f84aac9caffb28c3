namespace valviRel.Shared.Xml
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventCarePlanSubCategory
    {

        Arterial,

        Constipation,

        [System.Xml.Serialization.XmlEnumAttribute("Counselling / Emotional Support")]
        CounsellingEmotionalSupport,

        Mixed,

        Infected,

        Monitoring,

        [System.Xml.Serialization.XmlEnumAttribute("Problem Solving / Planning")]
        ProblemSolvingPlanning,

        [System.Xml.Serialization.XmlEnumAttribute("Raising awareness")]
        Raisingawareness,

        Sleep,

        [System.Xml.Serialization.XmlEnumAttribute("Smoking cessation")]
        Smokingcessation,

        [System.Xml.Serialization.XmlEnumAttribute("Syringe Driver")]
        SyringeDriver,

        Surgical,

        [System.Xml.Serialization.XmlEnumAttribute("Teaching / Training")]
        TeachingTraining,

        Venous,

        [System.Xml.Serialization.XmlEnumAttribute("Urthral Catheter")]
        UrthralCatheter,

        Other,
    }
}
