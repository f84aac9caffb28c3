using System;
using System.Security.Cryptography;
using System.Text;


namespace AlnoLor
{
	public class PasswordEncryption
	{ 
		/// <summary>
		/// Every key derives from this passphrase, so changing it makes earlier ciphertexts
		/// undecryptable.
		/// </summary>
		private static string Passphrase = "PASSPHRASE_PLACEHOLDER";

		public static string EncryptString(string Message)
		{
			// Step 1. We hash the passphrase using MD5
			// We use the MD5 hash generator as the result is a 128 bit byte array
			// which is a valid length for the TripleDES encoder we use below
			UTF8Encoding utf8 = new UTF8Encoding();
			MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
			// MD5 yields 16 bytes, which TripleDES takes as a two-key key.
			byte[] TDESKey = HashProvider.ComputeHash(utf8.GetBytes(Passphrase));

			// Step 2. Create a new TripleDESCryptoServiceProvider object
			TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();

			// Step 3. Setup the encoder
			TDESAlgorithm.Key = TDESKey;
			// ECB has no IV, so equal messages always give equal ciphertexts. DecryptString must
			// use the same mode and padding.
			TDESAlgorithm.Mode = CipherMode.ECB;
			TDESAlgorithm.Padding = PaddingMode.PKCS7;

			// Step 4. Convert the input string to a byte[]
			byte[] DataToEncrypt = utf8.GetBytes(Message);

			// Step 5. Attempt to encrypt the string
			byte[] Results = null;
			try
			{
				// A null Message throws from GetBytes. An empty one yields one 8-byte padding
				// block, 12 base64 characters.
				Results = TDESAlgorithm.CreateEncryptor().TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
			}
			finally
			{
				// Clear the TripleDes and Hashprovider services of any sensitive information
				TDESAlgorithm.Clear();
				HashProvider.Clear();
			}
			// Step 6. Return the encrypted string as a base64 encoded string
			return Convert.ToBase64String(Results);
		}


		public static string DecryptString(string Message)
		{
			// Step 1. We hash the passphrase using MD5
			// We use the MD5 hash generator as the result is a 128 bit byte array
			// which is a valid length for the TripleDES encoder we use below
			UTF8Encoding utf8 = new UTF8Encoding();
			MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
			byte[] TDESKey = HashProvider.ComputeHash(utf8.GetBytes(Passphrase));


			// Step 2. Create a new TripleDESCryptoServiceProvider object
			TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();

			// Step 3. Setup the decoder
			TDESAlgorithm.Key = TDESKey;
			TDESAlgorithm.Mode = CipherMode.ECB;
			TDESAlgorithm.Padding = PaddingMode.PKCS7;

			// Step 4. Convert the input string to a byte[]
			byte[] DataToDecrypt = Convert.FromBase64String(Message);

			// Step 5. Attempt to decrypt the string
			byte[] Results = null;
			try
			{
				Results = TDESAlgorithm.CreateDecryptor().TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
			}
			finally
			{
				// Clear the TripleDes and Hashprovider services of any sensitive information
				TDESAlgorithm.Clear();
				HashProvider.Clear();
			}
			// Step 6. Return the decrypted string in UTF8 format
			return utf8.GetString(Results);
		}
	}
}
