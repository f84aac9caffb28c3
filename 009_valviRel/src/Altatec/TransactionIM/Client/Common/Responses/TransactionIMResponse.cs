/*
 * Response envelope with encrypted payload bytes and a subscriber identifier; the parameterless
 * constructor leaves MessageType at the enum default.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Responses
{
    [Serializable]
    public class TransactionIMResponse : TransactionIMBaseResponse
    {
        public Guid SubscriberIdentifier { get; set; }
        public byte[] EncryptedData;

        public TransactionIMResponse()
        {
        }

        public TransactionIMResponse(MessageType messageType) : base(messageType)
        {
        }
    }
}
