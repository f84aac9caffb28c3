/*
 * Manages the lifecycle of an SMS session on a patient thread and builds before-and-after
 * difference text for logs. The begin, fail, finish and complete handlers each run their change
 * inside PerformPatientThreadUpdate on the current org's model. Returning the thread unchanged is
 * how they do nothing. They share the thread's CurrentSmsSession key and the consultation state
 * that _workflowStateHelper keeps for that key. Finishing or completing ends by clearing both.
 * Begin sets the sending flag, which stops finish from clearing the session until complete clears
 * it or fail resets the flag. The log helpers compare tickets and notes field by field and return
 * null when nothing differs.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Valvirel.Library.Extensions;

using valviRel.Desktop.Shared;

using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.XMPP;

using valviRel.Shared;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;

using FuzzySharp;

using Serilog;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    /// <summary>
    /// Patient thread serivce manages summaries of SMS history.
    /// </summary>
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        public void FinishSmsForPatient(PatientKey patientKey, bool keepDrafts)
        {
            // The null-conditional call makes this a silent no-op when the current org has no
            // tickets model. Whatever thread the lambda returns is the one stored.
            _dataModel
                .GetTicketsModelForCurrentOrg(nameof(FinishSmsForPatient))
                ?.PerformPatientThreadUpdate(patientKey, patientThread =>
                {
                    var sessionKey = patientThread.CurrentSmsSession;
                    // A thread with no active session has nothing to finish.
                    if (sessionKey == null)
                    {
                        return patientThread;
                    }
                    var consultationState = _workflowStateHelper.GetConsultationState(sessionKey);
                    if (consultationState == null)
                    {
                        // The thread names a session, but no consultation state exists for it, so
                        // the helper decides what thread to return.
                        return _HandleMissingSmsSessionWithWarning(sessionKey, patientThread, nameof(FinishSmsForPatient));
                    }
                    
                    // The finished notification is raised before the draft and sending checks, so
                    // it fires even when the session is kept below.
                    _patientProvider.OnPatientWorkflowFinished(patientThread.Patient.PatientIdentity);
                    
                    // With keepDrafts set and edited state, the session survives so the drafts are
                    // not lost. With no changes, keepDrafts has no effect and the session is
                    // cleared unless a send is running.
                    if (keepDrafts && consultationState.HasChanged())
                    {
                        return patientThread;
                    }

                    if (patientThread.IsCurrentlySendingSms)
                    {
                        // While currently sending we want to keep the UI open so can't remove the consultation state just yet.
                        return patientThread;
                    }

                    // Both the helper's state and the thread's pointer are cleared. Leaving the
                    // key on the thread without its state would send later calls down the
                    // missing-state branch.
                    _workflowStateHelper.ClearSession(sessionKey);
                    return patientThread.ClearCurrentSmsSession();
                }, nameof(FinishSmsForPatient));                
        }

        public void OnBeginSendSms(PatientKey patientKey)
        {
            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(OnBeginSendSms));
            // Without a model for the current org there is no thread to mark.
            if (model == null) return;

            model.PerformPatientThreadUpdate(patientKey, patientThread =>
            {
                // The sending flag is only set while a session exists, because the flag exists to
                // protect that session from FinishSmsForPatient.
                if (patientThread.CurrentSmsSession == null)
                {
                    Log.Warning("PatientThread: OnBeginSendSms: CurrentSmsSession is null");
                    return patientThread;
                }

                return patientThread.MarkIsCurrentlySendingSms(true);

            }, nameof(OnBeginSendSms));
        }

        public void OnFailedSendSms(PatientKey patientKey)
        {
            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(OnFailedSendSms));
            if (model == null) return;

            // A failed send only resets the flag and leaves the session and its consultation state
            // in place, so a later FinishSmsForPatient can clear them.
            model.PerformPatientThreadUpdate(patientKey, x => x.MarkIsCurrentlySendingSms(false), nameof(OnFailedSendSms));            
        }

        /// <summary>
        /// A SMS has completed sending, which means we need to pass whats currently on the consultation state up to the message thread
        /// and then free it up so its no longer the current session.
        /// </summary>
        public PatientTicketIdentity OnCompleteSendSms(PatientKey patientKey, TicketIdentity ticketIdentity, bool performWriteToRecord = true)
        {
            // The lambda assigns this value. It stays null when there is no model, no session, no
            // consultation state or no generated ticket items.
            PatientTicketIdentity outputTicketIdentity = null;
            // The full model is fetched here rather than just the tickets model, because ticket
            // generation needs its SummaryModel and the deferred write receives the whole model.
            var model = _dataModel.GetModelForCurrentOrg(false, nameof(OnCompleteSendSms));
            if (model == null) return outputTicketIdentity;

            // The write callback is only captured inside the update and is invoked after
            // PerformPatientThreadUpdate returns, so the write to record runs outside the thread
            // update.
            Action performWriteCallback = null;
            model.TicketsModel.PerformPatientThreadUpdate(patientKey, pt =>
            {
                var sessionKey = pt.CurrentSmsSession;
                if (sessionKey == null)
                {
                    Log.Warning("PatientThread: OnCompleteSendSms: CurrentSmsSession is null");
                    return pt;
                }

                var consultationState = _workflowStateHelper.GetConsultationState(sessionKey);
                if (consultationState == null)
                {
                    return _HandleMissingSmsSessionWithWarning(sessionKey, pt, nameof(OnCompleteSendSms));
                }

                // The workflow count goes up once for each completed send whose consultation state
                // was found, even if no ticket items result.
                _localPersistence.IncrementWorkflowCount();

                var ticketItems = _OnCompleteSendMessageGenerateTickets(model.SummaryModel, consultationState, ticketIdentity);
                // Generated items are pushed in order onto the current thread. For example, items
                // a and b give pt.WithPushedItem(a, false).WithPushedItem(b, false).
                var result = ticketItems.Aggregate(pt, (agg, x) => agg.WithPushedItem(x, false));

                // The returned identity comes from the first generated item only. An empty list
                // yields null, and that null is also what the deferred write receives.
                outputTicketIdentity = ticketItems.Any()
                    ? new PatientTicketIdentity(patientKey, ticketItems[0].Identity)
                    : null;

                if (performWriteToRecord)
                {
                    // Track reference to state after sending
                    var items = ticketItems.ToImmutableArray(x => x.Item);
                    // These items are built from the consultation state before the state is
                    // cleared below, so the deferred write does not depend on the session still
                    // existing.
                    var unwrappedItems = WriteToRecordItem.Create(patientKey, consultationState.ConsultationItemsForLatestAction, items);

                    var principalSystemInstancesAfter = consultationState.SystemContext.PrincipalSystemInstances;
                    var currentPrincipalSystemInstances = _clinicalSystemProvider.GetPrincipalSystemInstances();

                    // A mismatch between the principal system instances captured when the session
                    // started and the current ones is only logged. The write still goes ahead.
                    if (!principalSystemInstancesAfter.AreSameInstanceIds(currentPrincipalSystemInstances))
                    {
                        Log.Information("Write to record: Different PrincipalSystem instance since SMS session started. {before} {after}", principalSystemInstancesAfter.Processes, currentPrincipalSystemInstances.Processes);
                    }
                    
                    // The write is deferred only when the advice status asks to save on send.
                    // Otherwise the send completes without writing to the record.
                    if (consultationState.PatientAdviceStatus.SaveToRecordOnSend)
                    {
                        performWriteCallback = () => _PerformWriteToRecordTrackedOnSend(model, unwrappedItems, outputTicketIdentity?.TicketIdentity, ticketItems);
                    }
                }
                
                // The session is cleared whether or not performWriteToRecord was requested.
                _workflowStateHelper.ClearSession(sessionKey);
                return result.ClearCurrentSmsSession();
            }, nameof(OnCompleteSendSms));

            performWriteCallback?.Invoke();
            return outputTicketIdentity;
        }

        /// <summary>
        /// Add a ticket label to a patient ticket.
        /// </summary>
        public async Task<PatientThreadServiceResult> AddTicketLabel(
            PatientTicketIdentity identity,
            string labelCode,
            string otherDescription)
        {
            // The helper returns a pair, and only its second element is used. A null result is
            // reported as NoneChanged.
            return (await _PerformWithOrgIdAndThread(
                        identity,
                        "Add Ticket Label",
                        async (orgId, patientTicket) =>
                        {
                            return await _AddTicketLabel(patientTicket, orgId, labelCode, otherDescription);
                        }
                        )).Item2 ?? PatientThreadServiceResult.NoneChanged;
        }

        public string GetEmrRole()
        {
            return _GetEmrRole();
        }

        /// <summary>
        /// This overload converts the identity to its external DTO. A null patient identity flows
        /// through as null and yields null.
        /// </summary>
        private static string _LogDescribeTypes(PatientIdentity patientId) => _LogDescribeTypes(patientId?.ToPatientExternalIdentityDto());
        private static string _LogDescribeTypes(PatientExternalIdentityDto patient)
        {
            if (patient == null) return null;
            var ids = patient.PatientExternalIds;
            if (ids == null) return null;
            // Each external id becomes one line of the form "Type:Value", so a patient with two
            // ids gives two lines.
            return ids.Value
                .Select(id => $"{id.Type}:{id.Value}")
                .ToJoinedWithNewline();
        }

        private string _GetTicketDifferencesForLog(
            SummaryModel summaryModel,
            PatientThreadTicket ticketPre,
            PatientThreadTicket ticketPost)
        {
            // Each _DescribeIfDiff call yields null when the values match. Otherwise it yields one
            // line such as "Done: Pre: False, Post True".
            var isTicketFullyLoadedStr = _DescribeIfDiff(
                nameof(PatientThreadTicket.IsTicketFullyLoaded),
                ticketPre.IsTicketFullyLoaded,
                ticketPost.IsTicketFullyLoaded,
                (a, b) => a == b,
                x => x.ToString());

            // Done, Urgent and LastUpdated are printed through ?., so a null value prints as empty
            // text.
            var isTicketDone = _DescribeIfDiff(
                "Done",
                ticketPre.IsTicketDone,
                ticketPost.IsTicketDone,
                (a, b) => a == b,
                x => x?.ToString());

            var isTicketUrgent = _DescribeIfDiff(
                "Urgent",
                ticketPre.IsTicketUrgent,
                ticketPost.IsTicketUrgent,
                (a, b) => a == b,
                x => x?.ToString());

            // Assignees are compared with EqualsSafe and printed as their user id and user group
            // id, either of which may be blank.
            var assignee = _DescribeIfDiff(
                nameof(PatientThreadTicket.Assignee),
                ticketPre.Assignee,
                ticketPost.Assignee,
                (a, b) => a.EqualsSafe(b),
                x => $"U_{x?.User?.Id} UG{x?.UserGroup?.Id}");

            var lastUpdated = _DescribeIfDiff(
                nameof(PatientThreadTicket.LastUpdated),
                ticketPre.LastUpdated,
                ticketPost.LastUpdated,
                (a, b) => a == b,
                x => x?.ToString());

            var latestToken = _DescribeIfDiff(
                nameof(PatientThreadTicket.LatestToken),
                ticketPre.LatestToken,
                ticketPost.LatestToken,
                (a, b) => a == b,
                x => x);

            // Note changes come back as a multi-line block, or as null when no note differs.
            var noteDifferences = _GetNoteDifferencesForLog(summaryModel, ticketPre.Notes, ticketPost.Notes);

            // Null entries are dropped. If none remain, the result is null. Otherwise each change
            // takes its own line.
            var differences = new[]
            {
                isTicketFullyLoadedStr,
                isTicketDone,
                isTicketUrgent,
                assignee,
                lastUpdated,
                latestToken,
                noteDifferences
            }
                .FilterNotNullImmutableList();

            if (!differences.Any()) return null;
            
            return differences.ToJoinedWithNewline();
        }

        private string _GetNoteDifferencesForLog(
            SummaryModel summaryModel,
            ImmutableArray<IPatientThreadActionableNote> notesPre,
            ImmutableArray<IPatientThreadActionableNote> notesPost)
        {
            // Notes are keyed on UniqueId and CreatedAt together. A note whose CreatedAt changed
            // therefore appears under two keys, reported once as Missing Post and once as Missing
            // Pre.
            var mapPre = notesPre.ToImmutableDictionaryOnKey(x => (x.UniqueId, x.CreatedAt));
            var mapPost = notesPost.ToImmutableDictionaryOnKey(x => (x.UniqueId, x.CreatedAt));

            // The union of both key sets is ordered by CreatedAt and then by UniqueId, so the
            // output reads in creation order.
            var keys = mapPre.Keys.Concat(mapPost.Keys)
                .DistinctSafe()
                .OrderBySafe(x => x.Item2)
                .ThenBySafe(x => x.Item1)
                .ToImmutableArray();


            var keyDifferences = keys
                .Select(key =>
                {
                    var pre = mapPre.TryGet(key, null);
                    var post = mapPost.TryGet(key, null);

                    // A note present on only one side is reported as "Missing Pre" or "Missing
                    // Post" rather than compared field by field.
                    var description = _CompareNotesForLog(summaryModel, pre, post);
                    if (description == null) return null;

                    return $"{key.Item1}\n{description}";
                })
                .FilterNotNullImmutableList();


            if (keyDifferences.IsEmpty) return null;

            // The output starts with a header such as "Total items: 5. Differences: 2", followed
            // by a blank line. Each block is the note's UniqueId followed by its changes, and
            // blocks are separated by blank lines.
            return $"Total items: {keys.Length}. Differences: {keyDifferences.Count}{"\n\n"}"
                   + keyDifferences.ToSeperatedString("\n\n");
        }

        private string _CompareNotesForLog(
            SummaryModel summaryModel,
            IPatientThreadActionableNote pre,
            IPatientThreadActionableNote post)
        {
            if (pre == null) return "Missing Pre";
            if (post == null) return "Missing Post";

            // Per-folder unread state is checked only for user group inbox and practice group team
            // folders.
            var folders = summaryModel
                .GetFolders()
                .Where(f => f.ViewType == FolderViewType.UserGroupInbox
                            || f.ViewType == FolderViewType.PracticeGroupTeams);

            // This local helper compares one boolean read from the note before and after the
            // change.
            string DescribeNoteIfDiff(string context, Func<IPatientThreadActionableNote, bool> fnGet)
                => _DescribeIfDiff(context, fnGet(pre), fnGet(post), (a, b) => a == b, x => x.ToString());

            IEnumerable<string> DescribeFolderDiffs(PatientThreadFolder folder) => new[]
            {
                DescribeNoteIfDiff($"{nameof(IPatientThreadActionableNote.IsUnreadForUserGroup)} {folder.DebugDisplay}", x => x.IsUnreadForUserGroup(folder.EntityId)),
                DescribeNoteIfDiff($"{nameof(IPatientThreadActionableNote.IsUnreadForFolderContext)} {folder.DebugDisplay}", x => x.IsUnreadForFolderContext(folder)),
            };

            // The current user's unread state comes first, followed by two checks per folder. For
            // example, three folders give up to seven lines.
            var descriptions = new[]
                {
                    DescribeNoteIfDiff(nameof(IPatientThreadActionableNote.IsUnreadByCurrentUser), x => x.IsUnreadByCurrentUser()),
                }.Concat(folders.SelectMany(DescribeFolderDiffs))
                .FilterNotNullImmutableList();
            
            if (!descriptions.Any()) return null;

            return descriptions.ToJoinedWithNewline();
        }

        private static string _DescribeIfDiff<T>(
            string context,
            T pre,
            T post,
            Func<T, T, bool> fnAreSame,
            Func<T, string> fnPrint)
        {
            // Same values return null, so callers can filter out nulls and keep only the changed
            // fields.
            if (fnAreSame(pre, post)) return null;

            var output =  $"{context}: Pre: {fnPrint(pre)}, Post {fnPrint(post)}";
            return output;
        }
    }
}
