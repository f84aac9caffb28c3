/*
 * Wraps an HTTP status code and a lazily loaded XML document as a GPSoC web call result. It adds
 * text for verbose logging, which is the raw XML only when the caller allows it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Xml;
using valviRel.Shared.Xml.Altatec;
using Serilog;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    public class TransactionResult : AltatecGPSoCWebCallResult
    {
        /// <summary>
        /// A single shared lazy value that yields no document, reused by the no-content and failed
        /// results.
        /// </summary>
        private static readonly Lazy<XmlDocument?> _emptyDocument = new(() => null);

        private readonly string? _loggingXml;

        public static TransactionResult FromStatusCodeNoContent(HttpStatusCode statusCode) => new(statusCode, _emptyDocument, default);

        /// <summary>
        /// When logging is not allowed, "&lt;redacted&gt;" is stored instead of the response text;
        /// the document is still built from the full raw XML.
        /// </summary>
        public static TransactionResult FromRawXml(HttpStatusCode statusCode, string rawXml, bool canLogRawXml) =>
            new(statusCode, DocumentFromXml(rawXml), canLogRawXml ? rawXml : "<redacted>");

        public static TransactionResult FromDocument(HttpStatusCode statusCode, Lazy<XmlDocument?> lazyDocument) => new(statusCode, lazyDocument, default);

        /// <summary>
        /// One shared instance with status 500 and no document.
        /// </summary>
        public static TransactionResult Failed { get; } = new(HttpStatusCode.InternalServerError, _emptyDocument, default);

        private TransactionResult(HttpStatusCode statusCode, Lazy<XmlDocument?> lazyDocument, string? loggingXml)
            : base(statusCode, lazyDocument)
        {
            _loggingXml = loggingXml;
        }

        public string? GetRawXmlForLogging() => _loggingXml;

        public void LogResultVerbose()
        {
            Log.Verbose("AltatecGPSoC TransactionIm: {success} {statusCode} {access} {failType}\n{rawXml}", Success, StatusCode, Access, GetFailTypeDescription(), _loggingXml);
        }

        /// <summary>
        /// Checks the stored logging text. That text is the raw response only when FromRawXml
        /// allowed logging, "&lt;redacted&gt;" when it did not, and null for the other factories.
        /// </summary>
        protected override FailType? _OverrideFailTypeOnNullDocument() => _IsServiceUnAvailableHtml(_loggingXml);
    }
}
