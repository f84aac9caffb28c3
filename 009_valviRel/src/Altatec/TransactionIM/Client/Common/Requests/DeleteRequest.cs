/*
 * Request to delete an entity, identified by GUID and type, for a patient.
 */
using Altatec.TransactionIM.Client.Common;
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    [Serializable]
    public class DeleteRequest : DecryptedRequest
    {
        public PatientIdentifier PatientIdentifier { get; set; }
        public Guid EntityGuid { get; set; }
        public EntityType EntityType { get; set; }
    }

}
