/*
 * Request payload naming the application that subscribes.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
   [Serializable]
   public class SubscriptionRequest : DecryptedRequest
   {
      public string ApplicationIdentifier { get; set; }
   }
}
