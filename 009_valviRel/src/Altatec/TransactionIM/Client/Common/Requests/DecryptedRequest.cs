/*
 * Base for request payloads carrying the user's logon details; XmlInclude registers the five
 * subtypes so XmlSerializer can round-trip them through the base type.
 */
using Altatec.TransactionIM.Client.Common;
using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    [Serializable]
    [XmlInclude(typeof(SubscriptionRequest))]
    [XmlInclude(typeof(SwapModuleRequest))]
    [XmlInclude(typeof(SwapPatientRequest))]
    [XmlInclude(typeof(UnsubscribeRequest))]
    [XmlInclude(typeof(DeleteRequest))]
    public abstract class DecryptedRequest
    {
        public UserLogOnDetails UserLogOnDetails { get; set; }
    }
}
