/*
 * Base for response envelopes with a message type, an event code and description, and an
 * InteractionId. Unlike requests, no id is generated here, so it stays Guid.Empty unless set.
 * XmlInclude registers the three subtypes.
 */
using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Responses
{
    [Serializable]
    [XmlInclude(typeof(TransactionIMKeyResponse))]
    [XmlInclude(typeof(TransactionIMResponse))]
    [XmlInclude(typeof(TransactionIMErrorResponse))]
    public abstract class TransactionIMBaseResponse
    {
        public MessageType MessageType { get; set; }
        public int EventCode { get; set; }
        public string EventDescription { get; set; }
        public Guid InteractionId { get; set; }

        protected TransactionIMBaseResponse()
        {
        }

        protected TransactionIMBaseResponse(MessageType messageType)
        {
            MessageType = messageType;
        }
    }
}
