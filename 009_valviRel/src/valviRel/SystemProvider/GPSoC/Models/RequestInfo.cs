/*
 * Pairs a decrypted request XML string with its TransactionIM request XML.
 */
namespace valviRel.SystemProvider.GPSoC.Models
{
	public class RequestInfo
	{
		public string DecryptedRequestXml { get; set; }

		public string TransactionIMRequestXml { get; set; }
	}
}
