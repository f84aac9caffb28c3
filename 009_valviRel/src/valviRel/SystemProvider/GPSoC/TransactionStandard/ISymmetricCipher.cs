namespace valviRel.SystemProvider.GPSoC.TransactionStandard
{
    /// <summary>
    /// Triple DES over the serialised message, with the key agreed for the session.
    /// </summary>
    public interface ISymmetricCipher
    {
        T DecryptUsingTripleDes<T>(byte[] encryptedData, byte[] key) where T : class;
        byte[] EncryptUsingTripleDes<T>(T value, byte[] key) where T : class;
    }
}
