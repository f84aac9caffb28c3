/*
 * Broadcast payload naming the module that became active.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    [Serializable]
    public class ModuleChangedArgs : BroadcastArgs
    {
        public string ModuleName { get; set; }
    }
}
