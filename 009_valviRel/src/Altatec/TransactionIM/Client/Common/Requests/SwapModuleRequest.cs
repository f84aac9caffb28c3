/*
 * Request payload naming the module to switch to.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
   [Serializable]
   public class SwapModuleRequest : DecryptedRequest
   {
      public string ModuleName { get; set; }
   }
}
