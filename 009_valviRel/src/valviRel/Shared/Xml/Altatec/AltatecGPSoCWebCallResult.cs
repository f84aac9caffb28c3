using System;
using System.Linq;
using System.Net;
using System.Xml;

namespace valviRel.Shared.Xml.Altatec
{
    /// <summary>
    /// The answer of one GPSoC call (from the local listener or through the server's proxy): its
    /// HTTP status and the XML document, read lazily. Elements are found by local name, whatever
    /// their namespace: the data sits in a "Payload" element (inline XML or escaped XML text), a
    /// plain answer such as "OK" in "SimpleMessage", and a failure in an "Error" element whose
    /// "code" attribute names its <see cref="FailType"/> and whose text describes it.
    /// </summary>
    public abstract class AltatecGPSoCWebCallResult
    {
        public enum AccessType
        {
            None,
            Valid,
            SystemAccessDenied,
            UserAccessDenied
        }

        public enum FailType
        {
            None,
            ListPractitionersFailedPracticeAccessDenied,
            ListPractitionersFailedUserAccessDenied,
            ListPractitionersFailedInvalidUsername,
            ListPractitionersFailedUnsupportedNationalCode,
            FailedServerError,
            FailedGetCurrentPatientMultipleInstances,
            FailedGetCurrentPatientNoSelectedPatient,
            FailedPracticeAccessDenied,
            FailedUserAccessDenied,
            FailedEmptyUsername,
            FailedInvalidUsername,
            FailedUnsupportedNationalCode,
            FailedNoXml,
            FailedWebCall,
            FailedParseXml,
            FailedEnsureGpSystemConnectionMultiplePatientsMatching,
            FailedEnsureGpSystemConnectionNoCurrentPatient,
            FailedEnsureGpSystemConnectionWrongPatient,
            FailedEnsureGpSystemConnectionMissingXPathKeyword,
            ConsultationAlreadyExists,
            AmendmentCannotBeCreatedPerformedPreviously
        }

        private readonly Lazy<XmlDocument?> _lazyDocument;

        protected AltatecGPSoCWebCallResult(HttpStatusCode statusCode, Lazy<XmlDocument?> lazyDocument)
        {
            StatusCode = statusCode;
            _lazyDocument = lazyDocument;
        }

        public HttpStatusCode StatusCode { get; }

        public XmlDocument? Document => _lazyDocument.Value;

        public bool Success => (int)StatusCode >= 200 && (int)StatusCode < 300 && Document != null && _FindElement("Error") == null;

        public AccessType Access
        {
            get
            {
                if (Success) return AccessType.Valid;
                if (StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden) return AccessType.SystemAccessDenied;
                switch (GetFailType())
                {
                    case FailType.FailedPracticeAccessDenied:
                    case FailType.ListPractitionersFailedPracticeAccessDenied:
                        return AccessType.SystemAccessDenied;
                    case FailType.FailedUserAccessDenied:
                    case FailType.ListPractitionersFailedUserAccessDenied:
                        return AccessType.UserAccessDenied;
                    default:
                        return AccessType.None;
                }
            }
        }

        /// <summary>
        /// Null on success, and for an error whose code is not known.
        /// </summary>
        public FailType? GetFailType()
        {
            if (Success) return null;
            if (Document == null)
                return _OverrideFailTypeOnNullDocument() ?? ((int)StatusCode >= 200 && (int)StatusCode < 300 ? FailType.FailedNoXml : FailType.FailedWebCall);

            var error = _FindElement("Error");
            if (error == null) return FailType.FailedServerError;
            return Enum.TryParse<FailType>(error.Attributes?["code"]?.Value, out var failType) ? failType : null;
        }

        public string GetFailTypeDescription() => Success ? FailType.None.ToString() : GetFailType()?.ToString() ?? "Unknown";

        public string? TryGetErrorTextFromDocument() => _FindElement("Error")?.InnerText;

        public string? TryGetSimpleMessageResponse() => _FindElement("SimpleMessage")?.InnerText.Trim();

        /// <summary>
        /// The root element of the payload, or null when there is none or its text is no XML.
        /// </summary>
        public XmlNode? TryGetXmlNodeFromPayload()
        {
            var payload = _FindElement("Payload");
            if (payload == null) return null;

            var inline = payload.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            if (inline != null) return inline;

            return payload.InnerText.Trim().Length == 0 ? null : DocumentFromXml(payload.InnerText).Value?.DocumentElement;
        }

        protected virtual FailType? _OverrideFailTypeOnNullDocument() => null;

        /// <summary>
        /// An HTML "service unavailable" page in place of XML is a server failure.
        /// </summary>
        protected static FailType? _IsServiceUnAvailableHtml(string? text) =>
            text != null && text.IndexOf("Service Unavailable", StringComparison.OrdinalIgnoreCase) >= 0 ? FailType.FailedServerError : null;

        /// <summary>
        /// Parsed on first use; empty or malformed XML gives no document.
        /// </summary>
        protected static Lazy<XmlDocument?> DocumentFromXml(string? xml) => new(() =>
        {
            if (string.IsNullOrWhiteSpace(xml)) return null;
            try
            {
                var document = new XmlDocument();
                document.LoadXml(xml);
                return document;
            }
            catch (XmlException)
            {
                return null;
            }
        });

        private XmlElement? _FindElement(string localName) =>
            Document?.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(x => x.LocalName == localName);
    }
}
