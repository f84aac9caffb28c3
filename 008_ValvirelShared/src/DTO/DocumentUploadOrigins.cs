/*
 * One origin tag, produced by nameof and so equal to "FloreyCreateEditQuestion".
 */
namespace valviRel.Shared.DTO;

public static class DocumentUploadOrigins
{
    public const string FloreyCreateEditQuestion = nameof(FloreyCreateEditQuestion);
}
