/*
 * Unsubscribe request carrying only the inherited logon details.
 */
using Altatec.TransactionIM.Client.Common;
using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    [Serializable]
    public class UnsubscribeRequest : DecryptedRequest
    {
    }
}
