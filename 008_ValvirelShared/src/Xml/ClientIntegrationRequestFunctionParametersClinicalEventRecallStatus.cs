namespace valviRel.Shared.Xml
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventRecallStatus
    {

        [System.Xml.Serialization.XmlEnumAttribute("Awaiting Result")]
        AwaitingResult,

        Pending,

        [System.Xml.Serialization.XmlEnumAttribute("1st Recall")]
        Item1stRecall,

        [System.Xml.Serialization.XmlEnumAttribute("2nd Recall")]
        Item2ndRecall,

        [System.Xml.Serialization.XmlEnumAttribute("3rd Recall")]
        Item3rdRecall,

        Seen,

        [System.Xml.Serialization.XmlEnumAttribute("Cancelled by patient")]
        Cancelledbypatient,

        [System.Xml.Serialization.XmlEnumAttribute("Cancelled by clinician")]
        Cancelledbyclinician,
    }
}
