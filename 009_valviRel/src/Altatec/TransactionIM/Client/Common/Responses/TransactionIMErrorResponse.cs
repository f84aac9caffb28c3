/*
 * Response envelope preset to MessageType.Error; its details go in the inherited event fields.
 */
using System;

namespace Altatec.TransactionIM.Client.Common.Responses
{
    [Serializable]
    public class TransactionIMErrorResponse : TransactionIMBaseResponse
    {
        public TransactionIMErrorResponse() : base(MessageType.Error)
        {
        }
    }
}
