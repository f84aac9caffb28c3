/*
 * Holds helper code for a stub patient-thread model, plus the per-patient ticket model and part of
 * the patient-thread store. Note helpers collect user and user-group ids from different note types
 * and resolve them against the known users and groups. Each PatientThreadTicketModel keeps one
 * TicketState per ticket, and each state keeps a history of ticket summaries that Update extends.
 * PatientThreadStore guards its maps with a single lock and always has a fallback model for
 * unmatched patients.
 */
using Valvirel.Ticket.PublicDto;
using Serilog;
using valviRel.Desktop.Shared.Interactions;
using Valvirel.Library.Extensions;
using valviRel.Shared.Interactions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.Patient;
using FloreyResponse = Valvirel.Ticket.PublicDto.PatientThreadFloreyResponses.FloreyResponse;
using static Valvirel.Ticket.PublicDto.PatientThreadFloreyResponses;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        private static readonly TimeSpan _smsGenTimePeriod = TimeSpan.FromSeconds(25);
        private static readonly TimeSpan _limitedFeatureUsagePeriod = TimeSpan.FromSeconds(4);
        private static readonly TimeSpan _patientInitiatedGenTimePeriod = TimeSpan.FromSeconds(25);
        private static readonly TimeSpan _noteTimePeriod = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan _statusChangePeriod = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Static, so one value is shared by every instance of the model in the process.
        /// </summary>
        private static int _incrementUserId = 0;

        /// <summary>
        /// Static and not readonly, so a change made through one instance is seen by all the
        /// others.
        /// </summary>
        private static int _responsesFeatureUsageCount = 20;
        private static int _attachmentsFeatureUsageCount = 20;

        /// <summary>
        /// Gathers the user id of every user state across all the given email notes into a set,
        /// which removes duplicates, and then resolves the set against the known users.
        /// </summary>
        ImmutableArray<PatientThreadUser> _MatchingUsers(params PatientThreadEmailLinkNote[] notes)
        {
            return _MatchingUsers(
                notes.SelectMany(x => x.Message.UserStates.Value).Select(x => x.UserId).ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUser> _MatchingUsers(params PatientThreadTriageRequestNote[] notes)
        {
            return _MatchingUsers(notes.SelectMany(x => x.MatchingUserIds()).ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUser> _MatchingUsers(params PatientThreadPatientAppointmentRequestNote[] notes)
        {
            return _MatchingUsers(notes.SelectMany(x => x.MatchingUserIds()).ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUser> _MatchingUsers(
            ImmutableHashSet<string> ids)
        {
            // The result keeps the order of _allUsers, not the order of the ids. Ids with no
            // matching user are dropped, so an empty or unknown set gives an empty array.
            return _allUsers.Where(x => ids.Contains(x.ValviRelId)).ToImmutableArray();
        }

        /// <summary>
        /// Works for any note type through GetReferencedUserGroupIds. The typed overloads below
        /// instead read UserGroupStates from each note's message.
        /// </summary>
        ImmutableArray<PatientThreadUserGroup> _MatchingUserGroups(params PatientThreadNote[] notes)
        {
            return _MatchingUserGroups(notes.SelectMany(x => x.GetReferencedUserGroupIds()).ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUserGroup> _MatchingUserGroups(params PatientThreadSmsLinkNote[] notes)
        {
            return _MatchingUserGroups(notes.
                SelectMany(x => x.Message.UserGroupStates.Value).Select(x => x.UserGroupId).ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUserGroup> _MatchingUserGroups(params PatientThreadFloreyResponseNote[] notes)
        {
            return _MatchingUserGroups(notes.SelectMany(x => x.Message.UserGroupStates.Value).Select(x => x.UserGroupId).ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUserGroup> _MatchingUserGroups(params PatientThreadEmailLinkNote[] notes)
        {
            return _MatchingUserGroups(
                notes.SelectMany(x => x.Message.UserGroupStates.Value).Select(x => x.UserGroupId).ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUserGroup> _MatchingUserGroups(params PatientThreadTriageRequestNote[] notes)
        {
            return _MatchingUserGroups(
                notes.SelectMany(x => x.Message.UserGroupStates.Value)
                     .Select(x => x.UserGroupId)
                     .ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUserGroup> _MatchingUserGroups(params PatientThreadPatientAppointmentRequestNote[] notes)
        {
            return _MatchingUserGroups(
                notes.SelectMany(x => x.Message.UserGroupStates.Value)
                     .Select(x => x.UserGroupId)
                     .ToImmutableHashSet());
        }

        ImmutableArray<PatientThreadUserGroup> _MatchingUserGroups(
            ImmutableHashSet<string> ids)
        {
            // Same filtering rule as _MatchingUsers: the order follows _allUserGroups and unknown
            // ids are skipped.
            return _allUserGroups.Where(x => ids.Contains(x.Id)).ToImmutableArray();
        }

        ImmutableArray<PatientThreadTicketModel> _GetAllTicketModels()
        {
            return _storePatientTickets.GetAllModels();
        }

        static PatientIdentity _MapPatientId(PatientThreadTicketModel ticketModel)
        {
            // A model with no Patient passes a null external identity on to the mapper.
            return _MapPatientId(ticketModel.Patient?.PatientExternalIdentity);
        }

        static PatientIdentity _MapPatientId(UpdatePatientsPatient patient)
        {
            return _MapPatientId(patient.PatientExternalIdentity);
        }

        static PatientIdentity _MapPatientId(PatientExternalIdentityDto externalId)
        {
            return PatientIdentityMapper.MapToPatientId(externalId);
        }

        /// <summary>
        /// Update uses this to take a snapshot of a ticket summary before the summary is changed.
        /// Clone uses it to copy a whole ticket model.
        /// </summary>
        static T _Clone<T>(T item)
        {
            // ReSharper disable once InvokeAsExtensionMethod
            return JSONHelpers.Clone(item);
        }

        internal static ImmutableArray<T> _GetRange<T>(ImmutableArray<T> array, int index, int count)
        {
            return array.GetRange(index, count).ToImmutableArray();
        }

        /// <summary>
        /// Builds a stub response. When isAttachment is true, it gets one attachment with a fixed
        /// id. Each SNOMED code becomes its own write-to-record item carrying the answer text and
        /// the History type, so two codes give two items.
        /// </summary>
        internal static FloreyResponse _FloreyResponse(string question, string answer, bool isAttachment, string[] snomedCodes)
        {
            return new FloreyResponse
            {
                Question = question,
                Answer = new FloreyAnswer
                {
                    DisplayAnswer = answer,
                    FloreyPatientAttachments = isAttachment
                        ? ImmutableArray.Create(new FloreyPatientAttachment { AttachmentId = "some id" }).AsNullable()
                        : null,
                    FloreyWriteToRecordItems = snomedCodes.ToImmutableArray(sc =>
                        FloreyWriteToRecordData.Create(answer, new SnomedCode { ConceptId = sc }, null,
                            FloreyResponseCodeWriteToRecordType.History)),
                },
            };
        }

        /// <summary>
        /// Per-patient container. TicketStates is the real storage, and Tickets is a fresh
        /// projection of each state's Current every time it is read.
        /// </summary>
        class PatientThreadTicketModel
        {
            public PatientThreadTicketModel(PatientThreadPatientDetails patient, ImmutableArray<TicketState> ticketStates, ExternalEmailConversationCollection emailConversations)
            {
                Patient = patient;
                TicketStates = ticketStates;
                EmailConversations = emailConversations;
            }

            public PatientThreadPatientDetails Patient { get; private set; }

            public ImmutableArray<TicketState> TicketStates { get; private set; }

            public ImmutableArray<PatientThreadTicketDetails> Tickets => TicketStates.ToImmutableArray(x => x.Current);

            public ExternalEmailConversationCollection EmailConversations { get; private set; }

            /// <summary>
            /// Replaces the immutable array with a new one, so arrays already taken from
            /// TicketStates or Tickets do not see the new ticket.
            /// </summary>
            public void AddTicket(PatientThreadTicketDetails ticket)
            {
                TicketStates = TicketStates.Add(TicketState.Create(ticket));
            }

            public PatientThreadTicketModel Clone() => _Clone(this);

            /// <summary>
            /// Matches identities with SerializeAreSame. SingleOrDefault returns null when nothing
            /// matches but throws when two states match the same identity.
            /// </summary>
            public TicketState TryGetTicketState(TicketIdentity identity)
            {
                return TicketStates.SingleOrDefault(x => x.Current.TicketSummary.Identity.SerializeAreSame(identity));
            }

            public PatientThreadTicketDetails TryGetTicket(TicketIdentity identity)
            {
                return Tickets.SingleOrDefault(x => x.TicketSummary.Identity.SerializeAreSame(identity));
            }

            /// <summary>
            /// Unlike TryGetTicket, this throws when no ticket matches as well as when several do.
            /// </summary>
            public PatientThreadTicketDetails GetTicket(TicketIdentity identity)
            {
                return Tickets.Single(x => x.TicketSummary.Identity.SerializeAreSame(identity));
            }

            /// <summary>
            /// fnModify changes the ticket in place. An identity that is not found is ignored
            /// without any error.
            /// </summary>
            public void Update(TicketIdentity identity, Action<PatientThreadTicketDetails> fnModify)
            {
                var state = TryGetTicketState(identity);
                if (state == null)
                    return;
                // The snapshot has to be taken before fnModify runs. Otherwise the history entry
                // would record the changed summary instead of the one being replaced.
                var old = _Clone(state.Current.TicketSummary);
                fnModify(state.Current);
                // Appends the pre-change summary. After one update, the history holds the summary
                // stored at creation followed by this snapshot.
                state.UpdateHistoryWith(old);
            }

            /// <summary>
            /// Removes the ticket's whole state, history included, and hands back its current
            /// details so the caller can attach them elsewhere. Returns null when the identity is
            /// not found.
            /// </summary>
            public PatientThreadTicketDetails Detach(TicketIdentity identity)
            {
                var state = TryGetTicketState(identity);
                if (state == null)
                    return null;
                // TicketState does not override equality, so Remove finds the entry by reference.
                // That is the same instance TryGetTicketState returned.
                TicketStates = TicketStates.Remove(state);
                return state.Current;
            }
        }

        class TicketState
        {
            /// <summary>
            /// A new state starts with a history of exactly one entry, the ticket's own summary at
            /// creation.
            /// </summary>
            public static TicketState Create(PatientThreadTicketDetails details)
            {
                return new TicketState(details, ImmutableArray.Create(details.TicketSummary));
            }

            public TicketState(PatientThreadTicketDetails current, ImmutableArray<TicketSummary> summaryHistory)
            {
                Current = current;
                SummaryHistory = summaryHistory;
            }

            public PatientThreadTicketDetails Current { get; private set; }

            public ImmutableArray<TicketSummary> SummaryHistory { get; private set; }

            public void UpdateHistoryWith(TicketSummary snapshot)
            {
                SummaryHistory = SummaryHistory.Add(snapshot);
            }
        }

        partial class PatientThreadStore
        {
            /// <summary>
            /// Takes a snapshot under the lock. The result has one more entry than the map, because
            /// the unmatched-patient model is always appended last.
            /// </summary>
            public ImmutableArray<PatientThreadTicketModel> GetAllModels()
            {
                ImmutableArray<PatientThreadTicketModel> result;
                lock (_lock)
                {
                    result = _mapModels.Values.ToImmutableArray();
                    result = result.Add(_unmatchedPatientModel);
                }

                return result;
            }

            public PatientThreadPatientDetails GetExistingThreadPatient(PatientIdentity patientIdentity)
            {
                lock (_lock)
                {
                    // An unmatched identity never resolves to a stored patient.
                    if (patientIdentity.IsUnmatched())
                        return null;
                    var patients = _mapModels
                                   .Where(x => x.Key.IdentifiesSamePatient(patientIdentity))
                                   .Select(x => x.Value.Patient)
                                   .ToImmutableArray();
                    // More than one match is logged as an error rather than thrown, and the first
                    // match is still returned.
                    if (patients.Length > 1)
                    {
                        var ids = patientIdentity.AllIdentitiesDisplay();
                        Log.Error("Patients found for: {externalIds}", ids);
                    }

                    return patients.FirstOrDefault();
                }
            }

            /// <summary>
            /// A null id maps to the shared unmatched model. Otherwise the id is matched with
            /// IdentifiesSamePatient, not by key equality, so the stored key is reused even when it
            /// differs from id.
            /// </summary>
            public PatientThreadTicketModel GetOrAdd(PatientIdentity id,
                Func<PatientThreadPatientDetails, PatientThreadTicketModel> fnCreateModel)
            {
                lock (_lock)
                {
                    if (id is null)
                        return _unmatchedPatientModel;

                    // When nothing matches, kv is the default pair, so both Key and Value are
                    // null. SingleOrDefault throws if two stored keys match the same patient.
                    var kv = _mapModels.SingleOrDefault(x => x.Key.IdentifiesSamePatient(id));
                    // Prefers the patient of an existing model. Failing that, it looks in
                    // _mapPatients, which may also yield null.
                    var matchedPatient = kv.Value?.Patient ?? _mapPatients.SingleOrDefault(x => x.Key.IdentifiesSamePatient(id)).Value;
                    // The factory only runs when no model matched, so in that case matchedPatient
                    // always comes from _mapPatients. Holding the lock makes the lookup and the
                    // add one step with respect to the other locked methods.
                    return _mapModels.GetOrAdd(kv.Key ?? id, _ => fnCreateModel(matchedPatient));
                }
            }
        }
    }
}
