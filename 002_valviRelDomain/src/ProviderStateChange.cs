/*
 * Captures one provider state update: a connection type, a message type and an optional patient
 * identity. Instances are built only through Create.
 */
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class ProviderStateChange
    {
        public static ProviderStateChange Create(ConnectionType connectionType, MessageType messageType, PatientIdentity patientIdentity = null) =>
            new ProviderStateChange(connectionType, messageType, patientIdentity);

        private ProviderStateChange(ConnectionType connectionType, MessageType messageType, PatientIdentity patientIdentity)
        {
            ConnectionType = connectionType;
            PatientIdentity = patientIdentity;
            MessageType = messageType;
        }

        public ConnectionType ConnectionType { get; }
        public MessageType MessageType { get; }
        public PatientIdentity PatientIdentity { get; }

        /// <summary>
        /// Returns the negation of JSONHelpers.SerializeAreSame, so change is judged on the
        /// serialised form rather than by reference.
        /// </summary>
        public bool HasChanged(ProviderStateChange other) => !JSONHelpers.SerializeAreSame(this, other);
    }
}
