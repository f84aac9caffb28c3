/*
 * Tracks write-to-record work by unique id. Each tracked write runs a supplied handler, and
 * GetStatus reports None, InProgress, Success or Failure for an id. Only the batch form takes
 * shouldWriteDuplicates.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Services
{
    public interface IWriteToRecordTracker
    {
        WriteToRecordState GetStatus(string uniqueId);
        Task<bool> TrackedWriteToRecord(ImmutableArray<string> uniqueIds, bool createAttachments, WriteToRecordTracker.WriteToRecordsHandler fnWriteToRecord,
            bool shouldWriteDuplicates);
        Task<bool> TrackedWriteToRecord(string uniqueId, bool createAttachments, WriteToRecordTracker.WriteToRecordHandler fnWriteToRecord);
    }
    
    public enum WriteToRecordState
    {
        None,
        InProgress,
        Success,
        Failure
    }
}
