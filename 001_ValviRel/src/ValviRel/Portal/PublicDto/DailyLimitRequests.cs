/*
 * Selects which request kinds a daily limit covers: medical only, or admin too.
 */
namespace valviRel.Portal.PublicDto
{
    public enum DailyLimitRequests
    {
        Medical = 0,
        AdminAndMedical = 1,
    }
}
