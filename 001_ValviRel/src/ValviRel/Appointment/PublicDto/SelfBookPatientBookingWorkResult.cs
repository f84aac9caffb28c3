using valviRel.Shared.Classes;

using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto;

public class SelfBookPatientBookingWorkResult
{
    [Required]
    public int? ValviRelOrgId { get; set; }
    [Required]
    public string? RequestId { get; set; }
    public string? AppointmentId { get; set; }

    /// <summary>
    /// Replaced by Error property but set as this defaults to true.
    /// </summary>
    [Legacy("Replaced by property Error but still set because it defaults to true. Needs a server side change to change this behaviour once the minimum version is >= 3.241", UsedByClientsUpToVersion = "3.241")]
    public bool? IsTerminalFailure { get; set; }

    /// <summary>
    /// Read Error rather than IsTerminalFailure. The latter is still sent for clients up to 3.241.
    /// </summary>
    public BookingErrorType? Error { get; set; }

    /// <summary>
    /// None and Unknown are fixed at 0 and 1, and the rest follow on (SlotError 2, PatientError 3,
    /// InvalidIdError 4). Reordering or inserting members changes these numbers.
    /// </summary>
    public enum BookingErrorType
    {
        /// <summary>
        /// Booking should be successful unless caused by errors e.g. misconfigured integration caused by desktop such as wrong org id he/she might select
        /// </summary>
        None = 0,
        /// <summary>
        /// As the error types are not clear enough, anything not captured in bellow specific error types will just report as unknown
        /// </summary>
        Unknown = 1,
        /// <summary>
        /// Things like slot being already taken etc
        /// </summary>
        SlotError,
        /// <summary>
        /// Address, Phonenumber mismatch etc.
        /// </summary>
        PatientError,
        /// <summary>
        /// Invalid appointment id etc.
        /// </summary>
        InvalidIdError,
    }
}
