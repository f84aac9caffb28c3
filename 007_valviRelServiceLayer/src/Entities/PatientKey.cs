using System.Threading;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Keys a patient's thread. The identity and server id can be updated as more is learnt about
    /// the patient, so equality rests on the local id given at creation.
    /// </summary>
    public sealed class PatientKey : System.IEquatable<PatientKey>
    {
        private static int _lastLocalId;

        public static PatientKey UnmatchedPatientKey { get; } = new PatientKey(null, null);

        public static PatientKey Create(PatientIdentity patientIdentity, string serverId = null)
            => new PatientKey(patientIdentity, serverId);

        private PatientKey(PatientIdentity patientIdentity, string serverId)
        {
            LocalId = Interlocked.Increment(ref _lastLocalId);
            PatientIdentity = patientIdentity;
            ServerId = serverId;
        }

        public int LocalId { get; }
        public PatientIdentity PatientIdentity { get; private set; }
        public string ServerId { get; private set; }

        public bool IdentifiesSamePatient(PatientIdentity other)
            => PatientIdentity != null && other != null && PatientIdentity.IdentifiesSamePatient(other);

        public void UpdateToKnownServerId(PatientIdentity patientIdentity, string serverId)
        {
            PatientIdentity = patientIdentity;
            ServerId = serverId;
        }

        public string GetLogId() => $"{LocalId}:{ServerId}";

        public bool Equals(PatientKey other) => other != null && other.LocalId == LocalId;

        public override bool Equals(object obj) => obj is PatientKey other && Equals(other);

        public override int GetHashCode() => LocalId;

        public override string ToString() => GetLogId();
    }
}
