/*
 * Enumerates member kinds, with None as the zero default.
 */
namespace Valvirel.ClinicianMessaging.PublicDto
{
    public enum MemberType
    {
        None,
        User,
        Contact,
        System
    }
}
