/*
 * Extends WrappedResult with an IsConflict flag. Create makes a successful result that carries a
 * value, even when it is marked as a conflict. Fail makes an unsuccessful one with an error,
 * optional helper text, a null result and IsConflict set to false.
 */
namespace Valvirel.Library.Extensions
{
    public static class ConflictResult
    {
        public static ConflictResult<T> Create<T>(T result, bool isConflict)
        {
            return new ConflictResult<T>(isConflict, true, null, null, result);
        }

        public static ConflictResult<T> Fail<T>(string error, string? helperText = null) where T : class
        {
            return new ConflictResult<T>(false, false, error, helperText, null);
        }
    }

    public class ConflictResult<T> : WrappedResult<T>
    {
        public ConflictResult(bool isConflict, bool success, string? error, string? helperText, T? result) : base(success, error, helperText, result)
        {
            IsConflict = isConflict;
        }

        public bool IsConflict { get; }
    }
}
