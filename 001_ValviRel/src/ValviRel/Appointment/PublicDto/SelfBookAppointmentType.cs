/*
 * Two appointment types for self-booking: Telephone has value 0 and FaceToFace has value 1.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace valviRel.Appointment.PublicDto
{
    public enum SelfBookAppointmentType
    {
        Telephone,
        FaceToFace,
    }
}
