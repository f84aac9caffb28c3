/*
 * Base for outer request envelopes: each instance gets a new random InteractionId when
 * constructed, and subclasses fix MessageType through the second constructor. XmlInclude lets the
 * three subtypes serialize through the base type.
 */
using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    [Serializable]
    [XmlInclude(typeof(TransactionIMSubscriptionRequest))]
    [XmlInclude(typeof(TransactionIMProcessRequest))]
    [XmlInclude(typeof(TransactionIMKeyRequest))]
    public abstract class TransactionIMBaseRequest
    {
        public MessageType MessageType { get; set; }
        public Guid InteractionId { get; set; }

        protected TransactionIMBaseRequest()
        {
            InteractionId = Guid.NewGuid();
        }

        protected TransactionIMBaseRequest(MessageType messageType) : this()
        {
            MessageType = messageType;
        }
    }
}
