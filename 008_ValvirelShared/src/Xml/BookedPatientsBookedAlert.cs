using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace valviRel.Shared.Xml
{
    [GeneratedCode("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [XmlType(AnonymousType = true, Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
    public enum BookedPatientsBookedAlert
    {

        /// <remarks/>
        [XmlEnum("0")]
        Item0,

        /// <remarks/>
        [XmlEnum("1")]
        Item1,
    }
}
