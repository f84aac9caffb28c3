/*
 * Request payload identifying the patient to switch to.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
   [Serializable]
   public class SwapPatientRequest : DecryptedRequest
   {
      public PatientIdentifier PatientIdentifier { get; set; }
   }
}
