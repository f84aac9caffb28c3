using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace valviRel.Shared.Xml
{
    [GeneratedCode("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [XmlType(AnonymousType = true)]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventActivityMethod
    {

        /// <remarks/>
        Text,

        /// <remarks/>
        Email,

        /// <remarks/>
        [XmlEnum("Face to face")]
        Facetoface,

        /// <remarks/>
        Telephone,

        /// <remarks/>
        Letter,

        /// <remarks/>
        Fax,

        /// <remarks/>
        [XmlEnum("E-mail")]
        Email1,

        /// <remarks/>
        DNA,

        /// <remarks/>
        [XmlEnum("Discharge Summary Report")]
        DischargeSummaryReport,
    }
}
