namespace valviRel.Shared.Xml
{
    using System.Text.Json.Serialization;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeEpisodicity
    {

        New,

        Ongoing,
    }
}
