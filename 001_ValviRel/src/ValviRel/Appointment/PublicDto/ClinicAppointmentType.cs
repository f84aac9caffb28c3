/*
 * Lists the kinds of clinic appointment, and each member's EnumDescription attribute gives its
 * readable label.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Valvirel.Library.Extensions;

namespace valviRel.Appointment.PublicDto
{
    public enum ClinicAppointmentType
    {
        [EnumDescription("First attendance face to face")] FaceToFaceFirst,
        [EnumDescription("Follow up attendance face to face")] FaceToFaceFollowUp,

        /// <summary>
        /// Follow-up is declared before first here, so PhoneOrTelemedicineFollowUp is 2 and
        /// PhoneOrTelemedicineFirst is 3, and reordering members renumbers them.
        /// </summary>
        [EnumDescription("Follow up telephone or telemedicine consultation")]
        PhoneOrTelemedicineFollowUp,

        [EnumDescription("First telephone or telemedicine consultation")]
        PhoneOrTelemedicineFirst,
        [EnumDescription("Virtual admin")] VirtualAdmin,
        [EnumDescription("Other")] Other,
    }
}
