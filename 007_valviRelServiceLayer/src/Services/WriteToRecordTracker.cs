/*
 * Guards writes to the record so that, unless the caller allows duplicates, an id that is in
 * progress or has already succeeded is not written again. A shared concurrent dictionary maps each
 * id to its state and a Guid. Callers pass the actual write as a handler delegate. Both public
 * overloads go through _TrackedWriteToRecord, which registers ids, runs the handler and records
 * the outcome. GetStatus reads the same dictionary and reports None for ids that were never seen
 * or have been removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
        /// The status is InProgress while a write runs, then Success or Failure. The Guid is fresh
        /// for each registration attempt and becomes Guid.Empty once a result is recorded.
        /// </summary>
        private readonly ConcurrentDictionary<string, (WriteToRecordState Status, Guid Id)> _notesToWriteState =
            new ConcurrentDictionary<string, (WriteToRecordState, Guid)>();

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

        public Task<bool> TrackedWriteToRecord(
            string uniqueId,
            bool createAttachments,
            WriteToRecordHandler fnWriteToRecord)
        {
            // This overload never writes duplicates, so a second call for an id that is in
            // progress or has succeeded returns false without calling the handler.
            return _TrackedWriteToRecord(
                ImmutableArray.Create(uniqueId),
                () => fnWriteToRecord(uniqueId, createAttachments),
                false);
        }

        public WriteToRecordState GetStatus(string uniqueId)
        {
            return _notesToWriteState.TryGetValue(uniqueId, out var result)
                       ? result.Status
                       : WriteToRecordState.None;
        }

        /// <summary>
        /// Every id is registered before the handler runs, so a concurrent call for the same id
        /// sees InProgress and backs off. Select is fully enumerated, so every id is registered;
        /// ids newly registered by a call that then backs off are removed again.
        /// </summary>
        private async Task<bool> _TrackedWriteToRecord(
            ImmutableArray<string> uniqueIds,
            Func<Task<bool>> fnWriteToRecord,
            bool shouldWriteDuplicates)
        {
            // A flag is true where the id was already InProgress or Success. The flags line up
            // with uniqueIds by index for the cleanup below.
            var entryAlreadyExistsFlags = uniqueIds
                .Select(_CreateAndAddEntry)
                .ToList();
            var attemptingForExistingUniqueId = entryAlreadyExistsFlags
                .Any(entryAlreadyExists => entryAlreadyExists);

            // With shouldWriteDuplicates true, the handler runs even for ids that are already in
            // progress or have succeeded.
            if (attemptingForExistingUniqueId && !shouldWriteDuplicates)
            {
                for (var i = 0; i < uniqueIds.Length; i++)
                {
                    if (!entryAlreadyExistsFlags[i])
                    {
                        // Ids this call registered, including ones that had held Failure, are
                        // removed, so their status becomes None rather than Failure.
                        _RemoveInProgressEntry(uniqueIds[i]);
                    }
                }

                return false;
            }

            bool result;
            try
            {
                result = await fnWriteToRecord();
            }
            catch
            {
                uniqueIds.ForEach(uniqueId => _UpdateStatus(uniqueId, false));
                throw;
            }

            // Each id's final state is recorded only after the handler completes. If the handler
            // throws, ids are marked Failure so the write can be retried.
            uniqueIds.ForEach(uniqueId => _UpdateStatus(uniqueId, result));
            return result;
        }

        private void _RemoveInProgressEntry(string uniqueId)
        {
            if (_notesToWriteState.TryGetValue(uniqueId, out var entry)
                && entry.Status == WriteToRecordState.InProgress)
            {
                ((ICollection<KeyValuePair<string, (WriteToRecordState Status, Guid Id)>>)_notesToWriteState)
                    .Remove(new KeyValuePair<string, (WriteToRecordState Status, Guid Id)>(uniqueId, entry));
            }
        }

        private void _UpdateStatus(string uniqueId, bool success)
        {
            // Recording a result sets the Guid to Guid.Empty, which no new registration's Guid
            // will match.
            _notesToWriteState[uniqueId] =
                (
                    success ? WriteToRecordState.Success : WriteToRecordState.Failure,
                    Guid.Empty
                );
        }

        private bool _CreateAndAddEntry(string uniqueId)
        {
            var entryToAddIfDoesNotExist = (WriteToRecordState.InProgress, Guid.NewGuid());

            // A new entry is added when the id is absent or its last write failed; an InProgress
            // or Success entry is kept as it is.
            var result = _notesToWriteState
                .AddOrUpdate(
                    uniqueId,
                    key => entryToAddIfDoesNotExist,
                    (key, existing) => existing.Status == WriteToRecordState.Failure
                        ? entryToAddIfDoesNotExist
                        : existing);

            // For example, an existing Success entry keeps Guid.Empty, which differs from the new
            // Guid, so this returns true. A replaced Failure entry returns the new tuple, so this
            // returns false.
            return result.Id != entryToAddIfDoesNotExist.Item2; // check which object was returned, otherwise we'll have same Id as new or existing
        }
    }
}
