/*
 * States of a self-booking request; Incomplete is the zero value, so an unset field of this type
 * reads as Incomplete.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace valviRel.Appointment.PublicDto
{
    public enum SelfBookRequestStatus
    {
        Incomplete,
        Pending,
        Booked,
        Retry,
        Failed,
        Cancelled,
        Expired,
        Declined,
    }
}
