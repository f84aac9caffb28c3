/*
 * Keeps the client-side model of patient threads, in which each patient's tickets are grouped
 * under a PatientKey. Two observable maps are kept in step: _subjectThreadState maps each key to
 * its thread model, and _subjectTicketToPatientMap records which key currently owns each ticket.
 * Thread creation, initial unread summaries and demographic updates all go through
 * UpdateFromExisting on these observables. _PerformMapUpdate finds or creates the thread.
 * _TryMoveTicketsFromUnmatchedToMatchedAndMatchedToUnmatched then pulls tickets out of whichever
 * threads own them, so each ticket ends up in a single thread. A separate folder map records each
 * folder's load state and continuation token.
 */
namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    using Valvirel.Library.Extensions;
    using valviRel.ServiceLayer.Entities;
    using valviRel.Shared.MedicalRecord;
    using valviRel.Shared.Patient;
    using System;
    using System.Collections.Immutable;
    using System.Linq;

    public partial class PatientThreadService
    {
        private partial class TicketsModel : IDisposable
        {
            public void MarkFolderLoaded(PatientThreadFolder folder, string continuationToken)
            {
                // SetItem overwrites any earlier state for the same folder identity, so only the
                // most recent continuation token is kept.
                _subjectLoadedFolders.UpdateFromExisting(x => x.SetItem(folder.Identity, FolderLoadState.AsLoaded(continuationToken)));
            }

            public void CreateUpdatePatientThread(
                (PatientIdentity PatientIdentity, string Hash)? patientDetails,
                CombinePatientIdentities fnCombinePatientIds,
                Func<PatientKey, PatientThreadModel> fnCreatePatientThread,
                Func<PatientThread, PatientThread> fnUpdatePatientThread,
                ImmutableArray<TicketIdentity> ticketIdentitiesToMoveToThisThread)
            {
                // Update the current patient thread action _subjectThreadState
                _subjectThreadState.UpdateFromExisting(
                    map => _PerformMapUpdate(
                        map,
                        _subjectTicketToPatientMap,
                        patientDetails,
                        fnCombinePatientIds,
                        fnCreatePatientThread,
                        fnUpdatePatientThread,
                        ticketIdentitiesToMoveToThisThread));
            }

            /// <summary>
            /// Folds every summary entry through _PerformMapUpdate in order, starting from the
            /// current map. Each entry either merges its tickets into the thread it matches or
            /// creates a thread from server state with those tickets. Every ticket in an entry is
            /// also claimed for that entry's thread.
            /// </summary>
            public void RegisterUnreadFromInitialSummary(ImmutableArray<((PatientIdentity Identity, string Hash)?, ImmutableArray<PatientThreadTicket> Tickets)> summaryUnreadThreads)
            {
                _subjectThreadState.UpdateFromExisting(
                    init => summaryUnreadThreads.Aggregate(init, (agg, x) => _PerformMapUpdate(
                        agg,
                        _subjectTicketToPatientMap,
                        x.Item1,
                        (existFromKey, inbound) => existFromKey.Combine(inbound),
                        pkey => PatientThreadModel.FromServerState(PatientThreadPatient.CreateEmptyFromKey(pkey), x.Tickets, false, ChangeHandler),
                        pt => pt.WithServerUpdate(pt.Patient, x.Tickets, false),
                        x.Tickets.ToImmutableArray(y => y.Identity))));
            }
            
            public void WithPushedDemographics(PatientKey key, DateTimeOffset pushedAt)
            {
                _UpdatePatientFromExisting(key, x => x.WithPushedDemographics(pushedAt));
            }

            public void UpdatePatientDemographics(PatientKey key, PatientIdentity combined, IPatientDemographics demographics)
            {
                _UpdateIdentifiersAndPatient(key, combined, x => x.WithUpdatedDemographics(demographics));
            }

            public void UpdateWithCombinedIdentifiers(PatientKey key, PatientIdentity combined)
            {
                _UpdateIdentifiersAndPatient(key, combined, x => x.WithCombinedIdentitifiers(combined));
            }

            public bool PerformPatientThreadUpdate(PatientKey patient, Func<PatientThread, PatientThread> fnUpdate, string context)
            {
                // A missing thread is not treated as fatal: the error is logged with the caller's
                // context and false is returned.
                var td = _GetPatientThreadModel(patient);
                if (td == null)
                {
                    Serilog.Log.Error("Patient Thread Update: Cannot find Patient in model: {context}", context);
                    return false;
                }

                // The result reports whatever the thread model's own update returns.
                return td.UpdateFromExisting(fnUpdate);
            }

            public bool PerformPatientThreadTicketUpdate(PatientKey patient, PatientThreadTicketItem item, string context)
            {
                var existing = _GetPatientThreadModel(patient);

                if (existing == null)
                {
                    // Mirrors PerformPatientThreadUpdate: when no model exists for the patient,
                    // the call logs and returns false.
                    Serilog.Log.Error("Patient Thread Update: Cannot find Patient in model: {context}", context);
                    return false;
                }

                return _subjectTicketToPatientMap.UpdateFromExisting(iso =>
                {
                    return iso;
                });
            }
            
            public ImmutableArray<NoteSegment> LoadDraft(PatientTicketIdentity key)
                => _GetPatientThreadModel(key.PatientKey)?.PatientThread?.GetTicket(key.TicketIdentity)?.DraftSegments ?? ImmutableArray<NoteSegment>.Empty;

            private static ImmutableDictionary<PatientKey, PatientThreadModel> _GetInitialThreadState(PatientThreadModelChangeHandler changeHandler)
            {
                // The initial map always holds one entry, for the unmatched key, so tickets
                // without a known patient have a thread to live in.
                var key = PatientKey.UnmatchedPatientKey;
                var empty = PatientThreadModel.Empty(PatientThreadPatient.CreateEmptyFromKey(key), changeHandler);
                return ImmutableDictionary<PatientKey, PatientThreadModel>.Empty.Add(key, empty);
            }

            private static ImmutableDictionary<PatientKey, PatientThreadModel> _PerformMapUpdate(
                ImmutableDictionary<PatientKey, PatientThreadModel> map,
                LatestValueObservable<ImmutableDictionary<TicketIdentity, PatientKey>> ticketToPatientMapObs,
                (PatientIdentity PatientIdentity, string hash)? patientDetails,
                CombinePatientIdentities fnCombinePatientIds,
                Func<PatientKey, PatientThreadModel> fnCreatePatientThread,
                Func<PatientThread, PatientThread> fnUpdatePatientThread,
                ImmutableArray<TicketIdentity> ticketIdentitiesToMoveToThisThread)
            {
                #region Match Existing Patient Thread

                // An existing thread, if one is found, is updated through its own model. The
                // returned dictionary is then the same instance, and only new threads change the
                // map itself.
                var existingPatientThreadMatch = _MatchExistingPair(map, patientDetails);

                if (existingPatientThreadMatch.HasValue)
                {
                    var patientKey = existingPatientThreadMatch.Value.Key;

                    var threadModel = existingPatientThreadMatch.Value.Value;

                    // Identifiers are combined only when details were supplied and the matched
                    // thread is not the unmatched one, which keeps the unmatched key's identity
                    // untouched.
                    if (patientDetails.HasValue && !patientKey.PatientIdentity.IsUnmatched())
                    {
                        // Ensure it is combined
                        var patient = patientDetails.Value.PatientIdentity;
                        var hash = patientDetails.Value.hash;
                        var combined = fnCombinePatientIds(patientKey.PatientIdentity, patient);
                        patientKey.UpdateToKnownServerId(combined, hash);
                    }

                    // Ticket ownership is settled before fnUpdatePatientThread runs, so the update
                    // sees the tickets that were moved in.
                    _TryMoveTicketsFromUnmatchedToMatchedAndMatchedToUnmatched(threadModel, map, ticketIdentitiesToMoveToThisThread, ticketToPatientMapObs);

                    threadModel.UpdateFromExisting(fnUpdatePatientThread);
                                                            
                    return map;
                }

                #endregion

                // With no patient details, the new thread is created under the shared unmatched
                // key.
                var pkey =
                    patientDetails.HasValue
                        ? PatientKey.Create(patientDetails.Value.PatientIdentity, patientDetails.Value.hash)
                        : PatientKey.UnmatchedPatientKey;

                var pc = fnCreatePatientThread(pkey);

                // fnCreatePatientThread may return null. In that case tickets are not moved and
                // the map comes back unchanged.
                if (pc != null)
                {
                    _TryMoveTicketsFromUnmatchedToMatchedAndMatchedToUnmatched(pc, map, ticketIdentitiesToMoveToThisThread, ticketToPatientMapObs);
                }

                // ImmutableDictionary.Add throws if pkey is already present, so this path relies
                // on _MatchExistingPair having found no entry for that key.
                return pc == null ? map : map.Add(pkey, pc);
            }

            private static void _TryMoveTicketsFromUnmatchedToMatchedAndMatchedToUnmatched(
                PatientThreadModel threadModel,
                ImmutableDictionary<PatientKey, PatientThreadModel> map,
                ImmutableArray<TicketIdentity> ticketIdentitiesToMoveToThisThread,
                LatestValueObservable<ImmutableDictionary<TicketIdentity, PatientKey>> ticketToPatientMapObs)
            {
                var patientKey = threadModel.Patient.Key;
                
                ticketToPatientMapObs.UpdateFromExisting(ticketToPatientMap =>
                {
                    var ticketIdentities = ticketIdentitiesToMoveToThisThread;
                    // Gathers the distinct keys of other threads that currently own any requested
                    // ticket. Tickets absent from the map, or already owned by this thread, give
                    // no key.
                    var patientKeysForPatientThreadsToMoveTicketsAwayFrom =
                        ticketIdentities
                            .Select(x => ticketToPatientMap.TryGet(x))
                            .WhereNotNull()
                            .Where(x => x.NotEqualsSafe(patientKey))
                            .ToImmutableHashSet();

                    // Example: requesting T1 and T2 while both are unmapped or already owned by
                    // this key leaves the set empty. In that case only the ownership map is
                    // written, and no thread's ticket list changes.
                    if (patientKeysForPatientThreadsToMoveTicketsAwayFrom.IsEmpty)
                    {
                        // Add the tickets into the Ticket to Patient Map
                        var newMap1 = ticketIdentities.Aggregate(ticketToPatientMap, (agg, identity) => agg.SetItem(identity, patientKey));

                        return newMap1;
                    }

                    // Example: T1 is owned by A and T2 by this thread B. A's ticket T1 is
                    // collected, A drops T1 and T2, and B adds T1. Both identities are then mapped
                    // to B.
                    threadModel.UpdateFromExisting(pt =>
                    {   // Move tickets from other threads into this patientThread
                        var ticketsToMove = ImmutableArray<PatientThreadTicket>.Empty;
                        patientKeysForPatientThreadsToMoveTicketsAwayFrom.ForEach(
                            otherPatientKey =>
                            {
                                // Remove the Tickets from the other threads
                                var otherPatientThreadModel = map.TryGet(otherPatientKey);
                                otherPatientThreadModel?.UpdateFromExisting(ptToMoveAwayFrom =>
                                {   // Remove the tickets from the other thread
                                    // Identities already present in this thread are filtered out,
                                    // so moving a ticket never duplicates one that is already
                                    // here.
                                    var newTicketIdentitiesToMoveToThisThread = ticketIdentitiesToMoveToThisThread
                                            .FilterToImmutableList(x => pt.Tickets.None(t => t.Identity.EqualsSafe(x)));

                                    var moveTonewThreadTickets =
                                        ptToMoveAwayFrom
                                            .Tickets
                                            .FilterToImmutableList(t => newTicketIdentitiesToMoveToThisThread.Any(y => y.EqualsSafe(t.Identity)));

                                    ticketsToMove = ticketsToMove.AddRange(moveTonewThreadTickets);
                                    
                                    // Every requested identity is removed from the other thread,
                                    // including any that were not collected because this thread
                                    // already holds them.
                                    return ptToMoveAwayFrom.RemoveTickets(ticketIdentitiesToMoveToThisThread);
                                });
                            });

                            // Move the Tickets into this thread
                            return pt.AddTickets(ticketsToMove);
                    });

                    // Add/Replace the ticket states into the state model
                    var newMap = ticketIdentitiesToMoveToThisThread.Aggregate(ticketToPatientMap, (dict, item) => dict.SetItem(item, patientKey));
                    return newMap;
                });
            }

            private void _UpdateIdentifiersAndPatient(PatientKey key, PatientIdentity combined, Func<PatientThreadPatient, PatientThreadPatient> fnUpdatePatientFromExisting)
            {
                _subjectThreadState.UpdateFromExisting(
                    map =>
                    {
                        // Unknown keys are ignored and the map is returned as it is, so updates
                        // for a patient with no thread have no effect.
                        var pm = map.TryGet(key);

                        if (pm == null)
                        {
                            return map;
                        }

                        // Update the key to the combined, so the patient threads key is now updated to have combined identifiers
                        key.UpdateToKnownServerId(combined, key.ServerId);

                        // The entry is replaced with a model carrying the updated patient, and the
                        // hash stays as key.ServerId.
                        return map.SetItem(key, pm.WithUpdatedPatient(fnUpdatePatientFromExisting(pm.Patient)));
                    });
            }

            private void _UpdatePatientFromExisting(PatientKey key, Func<PatientThreadPatient, PatientThreadPatient> fnUpdatePatientFromExisting)
            {
                _subjectThreadState.UpdateFromExisting(
                    map =>
                    {
                        // Same lookup as _UpdateIdentifiersAndPatient, but the key's identifiers
                        // are left unchanged. A missing key leaves the map as it is.
                        var pm = map.TryGet(key);

                        if (pm == null)
                        {
                            return map;
                        }

                        return map.SetItem(key, pm.WithUpdatedPatient(fnUpdatePatientFromExisting(pm.Patient)));
                    });
            }
        }
    }
}
