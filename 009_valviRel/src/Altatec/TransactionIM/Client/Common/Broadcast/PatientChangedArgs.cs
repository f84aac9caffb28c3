/*
 * Broadcast payload listing the patient identifiers involved in a patient change.
 */
using System;
using System.Collections.Generic;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    [Serializable]
    public class PatientChangedArgs : BroadcastArgs
    {
        public List<PatientIdentifier> PatientIdentifiers { get; set; }
    }
}
