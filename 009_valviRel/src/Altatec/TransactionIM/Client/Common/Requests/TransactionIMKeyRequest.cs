/*
 * Envelope that requests the public key; it carries only MessageType.GetPublicKey.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    [Serializable]
    public class TransactionIMKeyRequest : TransactionIMBaseRequest
    {
        public TransactionIMKeyRequest() : base(MessageType.GetPublicKey)
        {
        }
    }
}
