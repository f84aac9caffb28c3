using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;

namespace AlnoLor
{
    /// <summary>
    /// A frame message exchanged with the clinical system's local listener: the message type and
    /// its named values, written as &lt;PatientAPI&gt;&lt;Type&gt;&lt;Name&gt;value&lt;/Name&gt;...&lt;/Type&gt;&lt;/PatientAPI&gt;.
    /// </summary>
    public class PatientAPIMessage
    {
        public PatientAPIMessage(ApiMessageType messageType)
        {
            RequestType = messageType;
        }

        public ApiMessageType RequestType { get; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public string ToXml() =>
            $"<PatientAPI><{RequestType}>" +
            string.Concat(Parameters.Select(x => $"<{x.Key}>{SecurityElement.Escape(x.Value)}</{x.Key}>")) +
            $"</{RequestType}></PatientAPI>";

        /// <summary>
        /// The PatientAPI wrapper is optional; an unknown message name gives Unknown.
        /// </summary>
        public static PatientAPIMessage FromXml(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            var element = document.DocumentElement;
            if (element.LocalName == "PatientAPI")
                element = element.ChildNodes.OfType<XmlElement>().First();

            var message = new PatientAPIMessage(Enum.TryParse<ApiMessageType>(element.LocalName, out var type) ? type : ApiMessageType.Unknown);
            foreach (var parameter in element.ChildNodes.OfType<XmlElement>())
                message.Parameters[parameter.LocalName] = parameter.InnerText;
            return message;
        }
    }
}
