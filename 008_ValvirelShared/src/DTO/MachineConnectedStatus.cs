/*
 * Reports a machine's connection or activity change, together with the user, the organisation, and
 * the machine's identifier, name, location and extension.
 */
namespace valviRel.Shared.DTO
{
    public class MachineConnectedStatus
    {
        public enum StatusType
        {
            /// <summary>
            /// None is zero, so a status left unset reads as None.
            /// </summary>
            None = 0,
            OnConnected = 1,
            OnDisconnected = 2,
            StatusUpdateActive = 3,
            StatusUpdateIdle = 4,
            MachineDetailsUpdate = 5
        }

        public StatusType Status { get; set; }
        public int? OrganisationId { get; set; }
        public PatientThreadUser FromUser { get; set; }
        public string MachineIdentifier { get; set; }
        public string ComputerName { get; set; }
        public string ComputerLocation { get; set; }
        public string TelephoneExtension { get; set; }
    }
}
