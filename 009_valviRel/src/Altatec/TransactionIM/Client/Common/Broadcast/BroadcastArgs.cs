/*
 * Common base for broadcast payloads; XmlInclude lets XmlSerializer round-trip the four subtypes
 * through a BroadcastArgs reference, so a new subtype needs an entry.
 */
using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    [Serializable]
    [XmlInclude(typeof(ModuleChangedArgs))]
    [XmlInclude(typeof(PatientChangedArgs))]
    [XmlInclude(typeof(SessionStatusChangedArgs))]
    [XmlInclude(typeof(SubscriberRemovedArgs))]
    public abstract class BroadcastArgs
    {
        public DateTime Time { get; set; }
        public BroadcastType BroadcastType { get; set; }
        public Guid SubscriberIdentifier { get; set; }
    }
}
