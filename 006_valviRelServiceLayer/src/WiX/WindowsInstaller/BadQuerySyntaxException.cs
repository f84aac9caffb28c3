/*
 * Installer exception for a malformed query, always built with the QUERY_SYNTAX_INVALID return
 * code. The shorter constructors chain to the full one, passing null for the missing message or
 * inner exception. The protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;


namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{

    [Serializable]
    public class BadQuerySyntaxException : InstallerException
    {
        public BadQuerySyntaxException(string msg, Exception innerException)
            : base((int)ReturnCode.QUERY_SYNTAX_INVALID, msg, innerException)
        {
        }

        public BadQuerySyntaxException(string msg)
            : this(msg, null)
        {
        }

        public BadQuerySyntaxException()
            : this(null, null)
        {
        }


        protected BadQuerySyntaxException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
