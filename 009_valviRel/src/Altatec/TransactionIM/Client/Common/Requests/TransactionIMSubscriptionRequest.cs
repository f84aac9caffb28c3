/*
 * Subscribe envelope that sends an encrypted symmetric key alongside the encrypted data.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    [Serializable]
    public class TransactionIMSubscriptionRequest : TransactionIMRequest
    {
        public byte[] EncryptedSymmetricKey;

        public TransactionIMSubscriptionRequest() : base(MessageType.Subscribe)
        {
        }
    }
}
