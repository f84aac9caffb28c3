/*
 * Failure reasons carried in the write-to-record orchestrators' Result types.
 */
namespace valviRel.ServiceLayer.Interfaces.WriteToRecord
{
    public enum WriteToRecordError
    {
        WriteFailed,
        ValidationFailed,
        NoteMightBeStale,
    }
}
