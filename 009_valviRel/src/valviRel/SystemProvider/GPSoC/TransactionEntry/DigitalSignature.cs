/*
 * Computes a Base64 SHA-1 digest of the first EWDS element in an XML document. The element's outer
 * XML has platform new lines turned into "\n" and is parsed again. It is then put through
 * exclusive XML canonicalisation, and the canonical text is hashed.
 */
using System;
using System.Xml;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.GPSoC.TransactionEntry
{
    /// <summary>
    /// Creates a digest for SOAP requests
    /// </summary>
    public static class DigitalSignature
    {
        public static string CreateDigest(XmlDocument document)
        {
            // Only the first EWDS element in document order is digested. With none present, the
            // indexer gives null and reading OuterXml throws.
            var securityElement = document.GetElementsByTagName("EWDS")[0];
            var body = securityElement.OuterXml;
            var canonicalisedDocument = _CanonicaliseXml(body);
            return Convert.ToBase64String(HashingHelpers.ComputeSha1Hash(canonicalisedDocument));
        }

        private static string _CanonicaliseXml(string inputXml)
        {
            var doc = new XmlDocument();
            
            // Need to normalise new lines because they count for the digest
            var inputXmlNewLinesParsed = inputXml.Replace(Environment.NewLine, "\n");
            
            doc.LoadXml(inputXmlNewLinesParsed);
            // Passing false leaves comments out of the canonical form, so comments inside the
            // element do not change the digest.
            var transformer = new System.Security.Cryptography.Xml.XmlDsigExcC14NTransform(false);
            transformer.LoadInput(doc);
            using (var reader = new System.IO.StreamReader(((System.IO.Stream)transformer.GetOutput(typeof(System.IO.Stream)))))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
