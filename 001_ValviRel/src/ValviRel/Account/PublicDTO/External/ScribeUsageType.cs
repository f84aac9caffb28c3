/*
 * Enumerates usage kinds; ConsultationCompleted, valued zero, is the only member.
 */
namespace Valvirel.Account.PublicDto.External
{
    public enum ScribeUsageType
    {
        ConsultationCompleted
    }
}
