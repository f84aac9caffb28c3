/*
 * Response to a public-key request, returning the key as RSAParameters and tagged GetPublicKey.
 */
using System;
using System.Security.Cryptography;

namespace Altatec.TransactionIM.Client.Common.Responses
{
    [Serializable]
    public class TransactionIMKeyResponse : TransactionIMBaseResponse
    {
        public RSAParameters PublicKey { get; set; }

        public TransactionIMKeyResponse() : base(MessageType.GetPublicKey)
        {
        }
    }
}
