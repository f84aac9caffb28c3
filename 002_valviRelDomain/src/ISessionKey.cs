/*
 * Identifies a session by a single Guid exposed as PublicKey.
 */
using System;

namespace valviRel.Domain
{

    public interface ISessionKey
    {

        Guid PublicKey { get; }
    }
}
