/*
 * Builds a signed SOAP request from an XML template file and posts it to a local HTTP endpoint,
 * returning the status code and body. The template's message-id marker is replaced with a fresh
 * GUID. A digest of the document is passed to the caller's signing function, and the returned
 * token, the digest and the signature are written into matching spec elements. When no payload is
 * built, the result is InternalServerError with a null body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using Serilog;

namespace valviRel.SystemProvider.GPSoC.TransactionEntry
{
	public class LocalAltatecGPSoCService : ILocalAltatecGPSoCService
	{
		private readonly Valvirel.Library.Extensions.ISystemCalls _systemCalls;
		private readonly HttpClient _localhostClient = new HttpClient();

		public LocalAltatecGPSoCService(Valvirel.Library.Extensions.ISystemCalls systemCalls)
		{
			_systemCalls = systemCalls;
		}

		public (HttpStatusCode statusCode, string responseXml) CallLocalHost(Func<string, (string publicToken, string signedData)?> fnGetSignatures)
		{
			var soapXml = Valvirel.Library.Extensions.PerformSafe.Perform(() => _ConstructSoapRequest(fnGetSignatures), "Unable to construct request payload");
			if (soapXml == null) return (HttpStatusCode.InternalServerError, null); 

			Log.Verbose(soapXml);
			var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost:8093") { Content = new StringContent(soapXml, Encoding.UTF8, "application/xml") };
			// Result blocks the calling thread until the endpoint replies.
			var response = _localhostClient.SendAsync(request).Result;
			
			return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
		}

		private string _ConstructSoapRequest(Func<string, (string publicToken, string signedData)?> fnGetSignatures)
		{
			var exampleXmlPath = _systemCalls.GetFullPathRelativeToExecuting(@"ALTATEC\GPSoC\GPSoCXml\GetCurrentPatientIdExample.xml");
			if (!_systemCalls.FileExists(exampleXmlPath))
			{
				Log.Error("Altatec GPSoC: Could not find xml file: {path}", exampleXmlPath);
				return null;
			}

			var exampleXmlFile = _systemCalls.FileReadAllText(exampleXmlPath);
			const string testIdToken= "<!--AltatecTestHarness:MessageId-->";
			var withMessageId = exampleXmlFile.Replace(testIdToken, Guid.NewGuid().ToString());

			var doc = new XmlDocument();
			doc.LoadXml(withMessageId);
			var digest = DigitalSignature.CreateDigest(doc);

			var signatures = fnGetSignatures.Invoke(digest);
			// A null result from the signing function stops the build without a payload.
			if (signatures == null)
			{
				Log.Error("Altatec GPSoC: Failed to sign GetCurrentPatient request");
				return null;
			}
			
			var (publicToken, signedData) = signatures.Value;
			foreach (XmlNode systemNode in doc.GetElementsByTagName("spec", "urn:nhs-itk:ns:201005"))
			{
				foreach (XmlAttribute attribute in systemNode.Attributes)
				{
					// Each spec element is matched by the text of any of its attributes, and the
					// value is then written into its second attribute by index.
					switch (attribute.InnerText)
					{
						case "altatec:BinarySecurityToken":
							_SetAttribute(systemNode, publicToken);
							break;
						case "altatec:MessageDigest":
							_SetAttribute(systemNode, digest);
							break;
						case "altatec:Signature":
							_SetAttribute(systemNode, signedData);
							break;
					}
				}
			}

			return doc.OuterXml;
		}

		/// <summary>
		/// The node must have at least two attributes, because index 1 is the second attribute in
		/// document order.
		/// </summary>
		private static void _SetAttribute(XmlNode node, string data)
			=> node.Attributes[1].InnerText = data;
	}
}
