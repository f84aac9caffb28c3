using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    public class WriteToRecordTracker : IWriteToRecordTracker
    {
        public delegate Task<bool> WriteToRecordHandler(string uniqueId, bool createAttachments);

        public delegate Task<bool> WriteToRecordsHandler(ImmutableArray<string> uniqueIds, bool createAttachments);

        /// <summary>
        /// Keyed by note unique id. The Guid marks which caller created an entry and is only
        /// meaningful while the entry is InProgress.
        /// </summary>
        private readonly ConcurrentDictionary<string, (WriteToRecordState Status, Guid Id)> _notesToWriteState =
            new ConcurrentDictionary<string, (WriteToRecordState, Guid)>();

        /// <summary>
        /// When shouldWriteDuplicates is true, the handler still runs if some ids are already
        /// tracked. All ids are then overwritten with the new outcome.
        /// </summary>
        public Task<bool> TrackedWriteToRecord(
            ImmutableArray<string> uniqueIds,
            bool createAttachments,
            WriteToRecordsHandler fnWriteToRecord,
            bool shouldWriteDuplicates)
        {
            return _TrackedWriteToRecord(
                uniqueIds,
                () => fnWriteToRecord(uniqueIds, createAttachments),
                shouldWriteDuplicates);
        }

        /// <summary>
        /// A single-id write never writes duplicates, so a note already in progress or written
        /// returns false without calling the handler.
        /// </summary>
        public Task<bool> TrackedWriteToRecord(
            string uniqueId,
            bool createAttachments,
            WriteToRecordHandler fnWriteToRecord)
        {
            return _TrackedWriteToRecord(
                ImmutableArray.Create(uniqueId),
                () => fnWriteToRecord(uniqueId, createAttachments),
                false);
        }

        /// <summary>
        /// Returns None for ids never tracked.
        /// </summary>
        public WriteToRecordState GetStatus(string uniqueId)
        {
            return _notesToWriteState.TryGetValue(uniqueId, out var result)
                       ? result.Status
                       : WriteToRecordState.None;
        }

        /// <summary>
        /// Every id is registered before the handler runs, so a concurrent call for the same id
        /// sees InProgress and backs off. Select is fully enumerated by Any only until the first
        /// true, so later ids may stay unregistered when an earlier one already exists.
        /// </summary>
        private async Task<bool> _TrackedWriteToRecord(
            ImmutableArray<string> uniqueIds,
            Func<Task<bool>> fnWriteToRecord,
            bool shouldWriteDuplicates)
        {
            var attemptingForExistingUniqueId = uniqueIds
                .Select(_CreateAndAddEntry)
                .Any(entryAlreadyExists => entryAlreadyExists);

            // Returning false here does not call the handler and leaves existing states untouched.
            if (attemptingForExistingUniqueId && !shouldWriteDuplicates)
            {
                return false;
            }

            var result = await fnWriteToRecord();

            // Each id's final state is recorded only after the handler completes. If the handler
            // throws, ids stay InProgress and later single writes for them are refused.
            uniqueIds.ForEach(uniqueId => _UpdateStatus(uniqueId, result));
            return result;
        }

        private void _UpdateStatus(string uniqueId, bool success)
        {
            _notesToWriteState[uniqueId] =
                (
                    success ? WriteToRecordState.Success : WriteToRecordState.Failure,
                    Guid.Empty
                );
        }

        /// <summary>
        /// Returns true when an entry already existed and was kept. A Failure entry is replaced by
        /// a fresh InProgress one so a failed write can be retried.
        /// </summary>
        private bool _CreateAndAddEntry(string uniqueId)
        {
            var entryToAddIfDoesNotExist = (WriteToRecordState.InProgress, Guid.NewGuid());

            var result = _notesToWriteState
                .AddOrUpdate(
                    uniqueId,
                    key => entryToAddIfDoesNotExist,
                    (key, existing) => existing.Status == WriteToRecordState.Failure
                        ? entryToAddIfDoesNotExist
                        : existing);

            // AddOrUpdate hands back either our new tuple or the existing one. Comparing the
            // freshly generated Guid tells them apart, because tuple state alone is the same for
            // both.
            return result.Id != entryToAddIfDoesNotExist.Item2; // check which object was returned, otherwise we'll have same Id as new or existing
        }
    }
}
