/*
 * Holds one headed section of thread summaries and merges a freshly built array of summaries into
 * its observable Items in place, so bound views get individual adds, replaces, inserts and
 * removals rather than a reset. UpdateItemsAssumeNewAtStart walks the new array by index and asks
 * _UpdateAtIndex to reconcile each position, using the dispose-handling wrapper so replaced or
 * removed view models are disposed. The done and urgent changes mutate an item and then remove and
 * re-insert it at the same index so the collection reports a change.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using valviRel.ServiceLayer.Entities;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using Valvirel.Library.Extensions;

namespace valviRel.UI.PatientThread
{
    public class ThreadSummaryListSection
    {
        public static ThreadSummaryListSection FromData(ThreadSummaryListSectionData data)
        {
            return new ThreadSummaryListSection(data.Header, data.HeaderIsVisible, data.Items);
        }

        private ThreadSummaryListSection(string header, bool headerIsVisible, ImmutableArray<ThreadSummaryViewModel> items)
        {
            Header = header;
            HeaderIsVisible = headerIsVisible;
            Items = new ObservableCollection<ThreadSummaryViewModel>(items);
        }

        public string Header { get; }

        public bool HeaderIsVisible { get; }

        public ObservableCollection<ThreadSummaryViewModel> Items { get; }

        /// <summary>
        /// Returns true if Items changed. Each incoming view model ends up either held by Items or
        /// disposed, so the caller gives up ownership of the whole array.
        /// </summary>
        public bool UpdateItemsAssumeNewAtStart(ImmutableArray<ThreadSummaryViewModel> arrUpdated)
        {
            var oc = Items.AsDisposeHandlingWrapper();

            var changed = false;
            for (var nx = 0; nx < arrUpdated.Length; nx++)
            {
                // Inserts made by _UpdateAtIndex grow the count, so this check uses the live
                // count; once the index passes it, the remaining new items are appended.
                if (oc.Count <= nx)
                {
                    oc.Add(arrUpdated[nx]);
                    changed = true;
                    continue;
                }
                if (_UpdateAtIndex(oc, arrUpdated, nx))
                {
                    changed = true;
                }
                else
                {
                    arrUpdated[nx].Dispose();
                }
            }

            // Old items left past the new length, including ones pushed right by inserts, are
            // removed from the end and disposed.
            while (oc.Count > arrUpdated.Length)
            {
                oc.RemoveAt(oc.Count - 1);
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Reconciles position nx with one item of look-ahead in both lists. Example: old [A,B],
        /// new [B]; A and B differ, the old next is B, so A is removed and disposed, and because
        /// the details match, the incoming B is disposed and the old B stays at index 0.
        /// </summary>
        private static bool _UpdateAtIndex(DisposeHandlingWrapper<ThreadSummaryViewModel> collection, ImmutableArray<ThreadSummaryViewModel> arrUpdated, int nx)
        {
            var updated = arrUpdated[nx];
            var oldest = collection[nx];
            if (oldest.AreSameIdentity(updated))
            {
                if (!oldest.AreSameDetails(updated))
                {
                    collection[nx] = updated;
                    return true;
                }
                return false;
            }

            var next = collection.Count > nx + 1 ? collection[nx + 1] : null;
            var updatedNext = arrUpdated.Length > nx + 1 ? arrUpdated[nx + 1] : null;

            // End of collection
            if (next == null)
            {
                // With no old item after this one, the last slot is replaced, but if more new
                // items follow, the new one is inserted so the old item is compared at the next
                // index.
                if (updatedNext == null)
                {
                    collection[nx] = updated;
                }
                else
                {
                    collection.Insert(nx, updated);
                }
                return true;
            }

            if (next.AreSameIdentity(updated))
            {
                // After removal, the matching old item sits at nx, so the index assignment below
                // replaces it and disposes it.
                collection.RemoveAt(nx);
                if (!next.AreSameDetails(updated))
                {
                    collection[nx] = updated;
                }
                else
                {
                    updated.Dispose();
                }
                return true;
            }

            // Example: old [A,C], new [B,C]; the next items both match C, so A is treated as
            // replaced by B.
            if (updatedNext != null && updatedNext.AreSameIdentity(next))
            {
                collection[nx] = updated;
                return true;
            }

            // updated has been added in the sequence somewhere
            collection.Insert(nx, updated);
            // Both branches above changed the collection, so true is returned even when nothing
            // was replaced.
            return true;
        }

        public void WithRemoved(ThreadSummaryViewModel found)
        {
            Items.AsDisposeHandlingWrapper().Remove(found);
        }

        public void WithChangeDoneState(ThreadSummaryViewModel found, bool isDone)
        {
            _PerformAndRaiseChange(found, x => x.ChangeDoneState(isDone));
        }

        public void WithChangeUrgentState(ThreadSummaryViewModel found, bool isUrgent)
        {
            _PerformAndRaiseChange(found, x => x.ChangeUrgentState(isUrgent));
        }

        private void _PerformAndRaiseChange(ThreadSummaryViewModel found, Action<ThreadSummaryViewModel> fnPerform)
        {
            // The match is by reference, so calling this on a section that does not hold the
            // instance changes nothing.
            var keyed = Items.SelectWithIndexes().FirstOrDefault(x => ReferenceEquals(x.Item, found));
            if (keyed == null) return;

            fnPerform(keyed.Item);

            // Removing and re-inserting the same instance at the same index makes the collection
            // raise change notifications so bound views show the mutated item.
            Items.RemoveAt(keyed.Index);
            Items.Insert(keyed.Index, keyed.Item);
        }

        /// <summary>
        /// Sections are compared by header text and header visibility only; their items are
        /// ignored.
        /// </summary>
        public bool AreSameSectionIdentity(ThreadSummaryListSectionData other)
        {
            return Header == other.Header && HeaderIsVisible == other.HeaderIsVisible;
        }
    }
}
