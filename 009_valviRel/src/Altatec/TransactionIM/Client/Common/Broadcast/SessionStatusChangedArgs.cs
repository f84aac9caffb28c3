/*
 * Broadcast payload reporting whether the session is now locked.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    [Serializable]
    public class SessionStatusChangedArgs : BroadcastArgs
    {
        public bool IsSessionLocked { get; set; }
    }
}
