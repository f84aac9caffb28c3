/*
 * Enumerates command outcomes with explicit values: None is zero, followed by success, no change
 * and failure.
 */
namespace Valvirel.Desktop.PublicDto
{
    public enum ContentResultType
    {
        None = 0,
        Success = 1,
        NoChange = 2,
        Failed = 3,
    }
}
