/*
 * Wraps a GUID session id and converts implicitly to the domain key, with null converting to null
 * and any other key becoming a new domain key with the same Id.
 */
using System;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Entities
{
    public class SessionKey
    {
        public SessionKey(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        /// <summary>
        /// The workflow keeps its state under the domain's key for the same id.
        /// </summary>
        public static implicit operator valviRel.Domain.SessionKey(SessionKey key) => key == null ? null : new valviRel.Domain.SessionKey(key.Id);
    }

    /// <summary>
    /// A conversion keeps only Id, so PatientIdentity and CallingName do not reach the domain key.
    /// </summary>
    public class PatientSessionKey : SessionKey
    {
        public PatientSessionKey(Guid id, PatientIdentity patientIdentity, string callingName) : base(id)
        {
            PatientIdentity = patientIdentity;
            CallingName = callingName;
        }

        public PatientIdentity PatientIdentity { get; }
        public string CallingName { get; }
    }
}
