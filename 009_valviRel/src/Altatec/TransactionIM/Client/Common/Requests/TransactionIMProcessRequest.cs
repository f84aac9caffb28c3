/*
 * Encrypted request envelope tagged with a subscriber identifier; the parameterless constructor
 * leaves MessageType at the enum default.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    [Serializable]
    public class TransactionIMProcessRequest : TransactionIMRequest
    {
        public Guid SubscriberIdentifier { get; set; }

        public TransactionIMProcessRequest()
        {
        }

        public TransactionIMProcessRequest(MessageType messageType) : base(messageType)
        {
        }
    }
}
