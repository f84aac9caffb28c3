/*
 * Holds the identifiers, keys and tokens for a load test, all kept as plain strings.
 */
namespace valviRel.SystemProvider.GPSoC.Models
{
	public class LoadTestInfo
	{
		public string ApplicationIdentifier { get; set; }

		public string SymmetricKey { get; set; }

		public string UserLoginName { get; set; }

		public string SubscriberIdentifier { get; set; }

		public string PublicKey { get; set; }

		public string SmartCardToken { get; set; }
	}
}
