/*
 * Broadcast payload giving the reason a subscriber was removed.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    [Serializable]
    public class SubscriberRemovedArgs : BroadcastArgs
    {
        public string Reason { get; set; }
    }
}
