/*
 * Sets which request kinds are accepted out of hours: none, admin, or both.
 */
namespace valviRel.Portal.PublicDto
{
    public enum AllowedOutOfHoursRequests
    {
        None = 0,
        Admin = 1,
        AdminAndMedical = 2,
    }
}
