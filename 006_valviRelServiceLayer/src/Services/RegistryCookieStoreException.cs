/*
 * Wraps cookie-loading failures, keeping the original deserialization exception as the inner
 * exception.
 */
using System;

namespace valviRel.ServiceLayer.Services
{
    public class RegistryCookieStoreException : Exception
    {
        public RegistryCookieStoreException(string message, Exception innerException) : base(message, innerException) { }
    }
}
