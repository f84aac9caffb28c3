/*
 * Models one patient's thread of tickets as an immutable value: every change builds a new
 * PatientThread, and several methods return the same instance when nothing would change. Tickets
 * are matched by identity throughout. WithPushedItem handles single pushed items, WithServerUpdate
 * merges batches from the server, and WithTicketUpdate, AddTickets and RemoveTickets make direct
 * edits. Alongside the tickets it carries the patient, an all-summaries-loaded flag, the current
 * SMS session and a sending-SMS flag. The two SMS fields are changed only by
 * WithCurrentSmsSession, MarkIsCurrentlySendingSms and ClearCurrentSmsSession.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThread
    {
        /// <summary>
        /// Starting point for a patient with nothing loaded: no tickets, summaries not yet
        /// complete, no SMS session and no send in progress.
        /// </summary>
        public static PatientThread Empty(PatientThreadPatient patient) =>
            new PatientThread(
                patient: patient, 
                tickets: ImmutableArray<PatientThreadTicket>.Empty,
                hasAllTicketSummaries: false, 
                currentSmsSession: null,
                isCurrentlySendingSms: false
            );

        /// <summary>
        /// Builds a thread from server data; SMS state starts cleared because none is passed in.
        /// </summary>
        public static PatientThread FromServerState(
            PatientThreadPatient patient,
            ImmutableArray<PatientThreadTicket> tickets,
            bool hasAllSummaries
        ) =>
            new PatientThread(
                patient: patient,
                tickets: tickets,
                hasAllTicketSummaries: hasAllSummaries,
                currentSmsSession: null,
                isCurrentlySendingSms: false
            );

        /// <summary>
        /// Private, so instances come only from the two factories and the With/Mark methods, each
        /// of which carries the other fields forward.
        /// </summary>
        private PatientThread(
            PatientThreadPatient patient,
            ImmutableArray<PatientThreadTicket> tickets,
            bool hasAllTicketSummaries,
            PatientSessionKey currentSmsSession,
            bool isCurrentlySendingSms)
        {
            Patient = patient;
            Tickets = tickets;
            HasAllTicketSummaries = hasAllTicketSummaries;
            CurrentSmsSession = currentSmsSession;
            IsCurrentlySendingSms = isCurrentlySendingSms;
        }

        public PatientThreadPatient Patient { get; }
        public ImmutableArray<PatientThreadTicket> Tickets { get; }
        /// <summary>
        /// Once true it stays true through WithServerUpdate; among the instance methods only
        /// MarkStale sets it back to false.
        /// </summary>
        public bool HasAllTicketSummaries { get; }
        public PatientSessionKey CurrentSmsSession { get; }
        public bool IsCurrentlySendingSms { get; }

        /// <summary>
        /// Replaces only the patient; tickets and SMS state carry over unchanged.
        /// </summary>
        public PatientThread WithUpdatedPatient(PatientThreadPatient patient) => new PatientThread(
            patient: patient,
            tickets: Tickets,
            hasAllTicketSummaries: HasAllTicketSummaries,
            currentSmsSession: CurrentSmsSession,
            isCurrentlySendingSms: IsCurrentlySendingSms
        );

        /// <summary>
        /// Finds the ticket with the item's identity. If one exists, it is swapped in place for
        /// that ticket's WithPushedItem result, with replaceExistingItem passed through. Otherwise
        /// a new ticket built from the single item is appended at the end. Always returns a new
        /// thread.
        /// </summary>
        public PatientThread WithPushedItem(PatientThreadTicketItem item, bool replaceExistingItem = true) {
            var existingTickets = Tickets;
            var existingTicket = existingTickets.FirstOrDefault(x => x.Identity.EqualsSafe(item.Identity));

            var newTickets = existingTicket != null
                ? existingTickets.Replace(
                    existingTicket,
                    existingTicket.WithPushedItem(item, replaceExistingItem)
                )
                : existingTickets.Add(
                    PatientThreadTicket.FromSinglePush(
                        item
                    )
                );

            return new PatientThread(
                patient: Patient,
                tickets: newTickets,
                hasAllTicketSummaries: HasAllTicketSummaries,
                currentSmsSession: CurrentSmsSession,
                isCurrentlySendingSms: IsCurrentlySendingSms
            );
        }

        public PatientThread WithServerUpdate(
            PatientThreadPatient patient,
            ImmutableArray<PatientThreadTicket> serverTickets,
            bool hasAllSummaries
        ) {
            // Merges by identity instead of replacing, so tickets known locally but absent from
            // this server batch are kept.
            var combinedTickets = _CombineTicketsFromServerUpdate(serverTickets);

            // Don't allow this to go back to false if it was true
            var hasAllSummariesTotal = HasAllTicketSummaries || hasAllSummaries;

            // The patient comes from the server, while the SMS session and sending flag are kept
            // from this instance.
            return new PatientThread(
                patient: patient,
                tickets: combinedTickets,
                hasAllTicketSummaries: hasAllSummariesTotal,
                currentSmsSession: CurrentSmsSession,
                isCurrentlySendingSms: IsCurrentlySendingSms
            );
        }

        public PatientThread WithCurrentSmsSession(PatientSessionKey smsSession)
            => new PatientThread(
                patient: Patient,
                tickets: Tickets,
                hasAllTicketSummaries: HasAllTicketSummaries,
                currentSmsSession: smsSession,
                isCurrentlySendingSms: IsCurrentlySendingSms
            );

        /// <summary>
        /// Keeps each ticket whose identity matches none in ticketsToRemove. Example: with tickets
        /// A, B and C, removing [B, D] gives A and C. Removing [D] alone keeps all three, and the
        /// length check then returns this.
        /// </summary>
        public PatientThread RemoveTickets(ImmutableArray<TicketIdentity> ticketsToRemove)
        {
            var removeResult = Tickets.FilterToImmutableArray(
                x => ticketsToRemove.None(y => y.EqualsSafe(x.Identity))
            );
            if (removeResult.Length == Tickets.Length)
            {
                return this;
            }

            return new PatientThread(
                patient: Patient,
                tickets: removeResult,
                hasAllTicketSummaries: HasAllTicketSummaries,
                currentSmsSession: CurrentSmsSession,
                isCurrentlySendingSms: IsCurrentlySendingSms
            );
        }

        /// <summary>
        /// Drops any incoming ticket whose identity is already in the thread and logs an error if
        /// any were dropped, then appends the rest in their given order. Example: with existing A,
        /// adding [A, B] logs once and yields A, B; adding [A] alone logs and returns this.
        /// </summary>
        public PatientThread AddTickets(ImmutableArray<PatientThreadTicket> ticketsToAdd)
        {
            var addResult = ticketsToAdd.FilterToImmutableArray(
                toAdd => Tickets.None(t => t.Identity.EqualsSafe(toAdd.Identity))
            );

            if (addResult.Length != ticketsToAdd.Length){
                Log.Error("Attempt to add Tickets which have the same identity as those already in the Thread");
            }

            if (addResult.Length == 0)
            {
                return this;
            }

            return new PatientThread(
                patient: Patient,
                tickets: Tickets.AddRange(addResult),
                hasAllTicketSummaries: HasAllTicketSummaries,
                currentSmsSession: CurrentSmsSession,
                isCurrentlySendingSms: IsCurrentlySendingSms
            );
        }

        /// <summary>
        /// Returns this when there is neither a session nor a send in progress; otherwise clears
        /// both together.
        /// </summary>
        public PatientThread ClearCurrentSmsSession()
        {
            if (CurrentSmsSession == null && !IsCurrentlySendingSms)
            {
                return this;
            }

            return new PatientThread(
                patient: Patient,
                tickets: Tickets,
                hasAllTicketSummaries: HasAllTicketSummaries,
                currentSmsSession: null,
                isCurrentlySendingSms: false
            );
        }

        /// <summary>
        /// Always builds a new instance, even when the flag already has the requested value.
        /// </summary>
        public PatientThread MarkIsCurrentlySendingSms(bool isCurrentlySendingSms)
            => new PatientThread(
                patient: Patient,
                tickets: Tickets,
                hasAllTicketSummaries: HasAllTicketSummaries,
                currentSmsSession: CurrentSmsSession,
                isCurrentlySendingSms: isCurrentlySendingSms
            );

        /// <summary>
        /// Marks every ticket stale and resets HasAllTicketSummaries to false, so a later server
        /// update or MarkHasAllTicketsFromEmpty must set it again.
        /// </summary>
        public PatientThread MarkStale()
            => new PatientThread(
                patient: Patient,
                tickets: Tickets.ToImmutableArray(x => x.MarkStale()),
                hasAllTicketSummaries: false,
                currentSmsSession: CurrentSmsSession,
                isCurrentlySendingSms: IsCurrentlySendingSms
            );

        /// <summary>
        /// Applies fnMap to the ticket with that identity. Returns this if no such ticket exists or
        /// if the mapped ticket Equals the original. Otherwise the result replaces the original at
        /// the same position.
        /// </summary>
        public PatientThread WithTicketUpdate(TicketIdentity identity, Func<PatientThreadTicket, PatientThreadTicket> fnMap) {
            var existing = Tickets.FirstOrDefault(x => x.Identity.EqualsSafe(identity));
            if (existing == null) {
                return this;
            }

            var updated = fnMap(existing);
            if (existing.Equals(updated)) {
                return this;
            }

            var tickets = Tickets.Replace(
                existing,
                updated
            );
            return new PatientThread(
                patient: Patient,
                tickets: tickets,
                hasAllTicketSummaries: HasAllTicketSummaries,
                currentSmsSession: CurrentSmsSession,
                isCurrentlySendingSms: IsCurrentlySendingSms
            );
        }

        /// <summary>
        /// Sets HasAllTicketSummaries for a thread loaded with no tickets. Tickets already present
        /// only trigger a warning and are kept. Returns this if the flag is already set.
        /// </summary>
        public PatientThread MarkHasAllTicketsFromEmpty() {
            if (Tickets.Any()) {
                Log.Warning("Marking Thread as 'Loaded from Empty' but has some Tickets. {patientId}", Patient.Key.GetLogId());
            }
            if (!HasAllTicketSummaries) {
                return new PatientThread(
                    patient: Patient,
                    tickets: Tickets,
                    hasAllTicketSummaries: true,
                    currentSmsSession: CurrentSmsSession,
                    isCurrentlySendingSms: IsCurrentlySendingSms
                );
            }

            return this;
        }

        /// <summary>
        /// Flattens the items of all tickets in ticket order, evaluated lazily on each enumeration.
        /// </summary>
        public IEnumerable<PatientThreadItem> AllTicketItems => Tickets
            .SelectMany(x => x.Items);

        public PatientThreadTicket GetTicket(TicketIdentity identity)
            => _GetTicket(identity);

        /// <summary>
        /// Returns null when no ticket has the identity; otherwise pairs the ticket with this
        /// thread's patient.
        /// </summary>
        public PatientThreadPatientTicket GetPatientTicket(TicketIdentity identity) {
            var ticket = _GetTicket(identity);

            if (ticket == null) {
                return null;
            }

            return new PatientThreadPatientTicket(
                patient: Patient,
                ticket: ticket
            );
        }

        private PatientThreadTicket _GetTicket(TicketIdentity identity) => Tickets
            .FirstOrDefault(x => x.Identity.EqualsSafe(identity));

        /// <summary>
        /// Builds a lookup by identity for each side, walks the distinct identities of both, and
        /// decides per identity. When an identity is in both, the existing ticket takes the
        /// server's assignee, done and urgent flags, last-updated time, latest token and items.
        /// IsTicketFullyLoaded stays true if either side had it. When it is on one side only, that
        /// ticket is used unchanged. Example: existing A, B and server B, C give A unchanged, B
        /// merged and C from the server.
        /// </summary>
        private ImmutableArray<PatientThreadTicket> _CombineTicketsFromServerUpdate(ImmutableArray<PatientThreadTicket> serverTickets){
            var mapServerTickets = serverTickets
                .ToImmutableDictionaryOnKey(x => x.Identity);
            var mapExistingTickets = Tickets
                .ToImmutableDictionaryOnKey(x => x.Identity);

            var combinedTickets = mapServerTickets.Keys
                .Concat(mapExistingTickets.Keys)
                .DistinctSafe()
                .Select(key => {
                    var existing = mapExistingTickets.TryGet(key);
                    var server = mapServerTickets.TryGet(key);

                    if (existing != null && server != null)
                    {
                        return existing.WithPushedItems(
                            assignee: server.Assignee,
                            isTicketDone: server.IsTicketDone,
                            isTicketUrgent: server.IsTicketUrgent,
                            lastUpdated: server.LastUpdated,
                            latestToken: server.LatestToken,
                            serverItems: server.Items,
                            isTicketFullyLoaded: existing.IsTicketFullyLoaded || server.IsTicketFullyLoaded
                        );
                    }

                    if (existing != null)
                    {
                        return existing;
                    }

                    if (server != null)
                    {
                        return server;
                    }

                    // Reached only if neither lookup yields a ticket for a key taken from them;
                    // the null is logged here and removed by the final filter.
                    Log.Error("Patient Thread Creating Tickets from Server Items - could not find key: {key}", key.GetLogDisplay());
                    return null;
                });

            return combinedTickets.FilterNotNullImmutableArray();
        }
    }
}
