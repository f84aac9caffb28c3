/*
 * Immutable holder for the user's logon and display names, an optional subscriber identifier and a
 * byte list for the symmetric key, all set once in the constructor.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    public class ResponseData
    {
        public ResponseData(string userLogOnName,
                            string userDisplayName,
                            Guid? subscriberIdentifier,
                            ImmutableList<byte> symmetricKey)
        {
            UserLogOnName = userLogOnName;
            UserDisplayName = userDisplayName;
            SubscriberIdentifier = subscriberIdentifier;
            SymmetricKey = symmetricKey;
        }

        public string UserLogOnName { get; }
        public string UserDisplayName { get; }
        /// <summary>
        /// Nullable, so a response can carry no subscriber identifier.
        /// </summary>
        public Guid? SubscriberIdentifier { get; }
        public ImmutableList<byte> SymmetricKey { get; }
    }
}
