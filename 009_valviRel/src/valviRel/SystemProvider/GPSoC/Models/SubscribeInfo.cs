/*
 * Holds an RSA public key and a flag to override it on subscribe.
 */
using System.Security.Cryptography;

namespace valviRel.SystemProvider.GPSoC.Models
{
	public class SubscribeInfo
	{
		public RSAParameters PublicKey { get; set; }

		public bool IsOverridePublicKeyOnSubscribe { get; set; }
		
	}
}
