namespace valviRel.GpClinicalSystem.PublicDto
{
    public class SignGetCurrentPatientRequest
    {																								// what will have been sent from Desktop to SCP to ALTATEC APP and then to ALTATEC Partner to be signed
		/// <summary>
		/// The digest is carried as a Base64 string, not raw bytes. Decode it before comparing with
		/// a computed hash.
		/// </summary>
		public string MessageDigest { get; set; }             // Base64 encoded byte array 'SHA-1 (FROM AUTH DETAILS MODEL, When message = requested endpoint, Nonce = time, UserLogOnName = SmartCardPin, UserLongDisplayName = SSOLogOnname, MessageDigest = identifierBeingSent)
    }
}
