/*
 * Adds encrypted payload bytes to the request envelope; both constructors only forward to the
 * base, which assigns InteractionId.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    [Serializable]
    public abstract class TransactionIMRequest : TransactionIMBaseRequest
    {
        public byte[] EncryptedData;

        protected TransactionIMRequest()
        {
        }

        protected TransactionIMRequest(MessageType messageType) : base(messageType)
        {
        }
    }
}
