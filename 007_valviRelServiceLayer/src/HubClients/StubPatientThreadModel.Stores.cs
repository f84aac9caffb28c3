/*
 * Two in-memory stores, each guarded by its own lock, nested in StubPatientThreadModel.
 * PatientThreadStore keeps one ticket model per patient in _mapModels, one shared model for
 * tickets with no patient, and separate patient details in _mapPatients. Each public method takes
 * the lock, finds the target model, passes it through a caller-supplied function and writes the
 * result back. Matching and unmatching move a ticket between the unmatched model and a patient
 * model through _MoveTicketBetweenModels. EmailDataStore keeps external email contacts keyed by
 * email address, where a later update replaces the earlier entry for the same address.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        private partial class PatientThreadStore
        {
            /// <summary>
            /// The unmatched model is searched first, so an item id found there wins and the
            /// patient models are never scanned.
            /// </summary>
            public void UpdateThreadForItemId(
                string itemId,
                Func<PatientThreadTicketModel, PatientThreadTicketModel> fnGetUpdated
            )
            {
                lock (_lock)
                {
                    var isInUnmatched = _GetAllItemsAllTickets(_unmatchedPatientModel)
                        .Any(i => i.Id == itemId);

                    if (isInUnmatched)
                    {
                        _unmatchedPatientModel = fnGetUpdated(_unmatchedPatientModel);
                        return;
                    }

                    // Single throws InvalidOperationException if no patient model holds the item,
                    // or if more than one does. Writing back under kvp.Key keeps the stored key
                    // object.
                    var kvp = _mapModels.Single(kvp => _GetAllItemsAllTickets(kvp.Value).Any(i => i.Id == itemId));
                    _mapModels[kvp.Key] = fnGetUpdated(kvp.Value);
                }
            }

            /// <summary>
            /// Allows updates to PatientThreadTicketModels.
            /// Pass patient as null for unmatched.
            /// Returns the new model,
            /// in case caller wants the values without
            /// having to re-locate them again.
            /// </summary>
            public PatientThreadTicketModel UpdateThreadForPatient(
                PatientIdentity? patient,
                Func<
                    PatientThreadTicketModel,
                    PatientThreadTicketModel
                > fnUpdate
            )
            {
                lock (_lock)
                {
                    if (patient is null)
                    {
                        _unmatchedPatientModel = fnUpdate(_unmatchedPatientModel);
                        return _unmatchedPatientModel;
                    }

                    // The lookup uses IdentifiesSamePatient rather than dictionary key equality,
                    // so it is a linear scan. It throws unless exactly one stored key matches,
                    // which means the patient must already have a model.
                    var kvp = _mapModels.Single(
                        x => x.Key.IdentifiesSamePatient(patient)
                    );

                    var updated = fnUpdate(kvp.Value);
                    _mapModels[kvp.Key] = updated;
                    return updated;
                }
            }

            /// <summary>
            /// The source is always the unmatched model and the target is the patient's model. The
            /// function receives the source model and the target's Patient details, and it returns
            /// the ticket details that get added to the target.
            /// </summary>
            public PatientThreadTicketModel MatchTicketToPatient(
                PatientIdentity patient,
                Func<
                    PatientThreadTicketModel,
                    PatientThreadPatientDetails?,
                    PatientThreadTicketDetails
                > fnDetachAndUpdate
            )
            {
                lock (_lock)
                {
                    var fn =
                        fnDetachAndUpdate;
                    var modelToRemove = _unmatchedPatientModel;
                    var modelToAddTo = _mapModels.Single(
                        x => x.Key.IdentifiesSamePatient(patient)
                    ).Value;
                    // Neither _unmatchedPatientModel nor the dictionary entry is reassigned here.
                    // The change reaches the store only through what the function and AddTicket do
                    // to the existing model objects.
                    return _MoveTicketBetweenModels(fn, modelToRemove, modelToAddTo);
                }
            }

            public PatientThreadTicketModel UnmatchTicketFromPatient(
                TicketIdentity ticketIdentity,
                Func<
                    PatientThreadTicketModel,
                    PatientThreadPatientDetails?,
                    PatientThreadTicketDetails
                > fnDetachAndUpdate
            )
            {
                lock (_lock)
                {
                    var fn =
                        fnDetachAndUpdate;
                    // A model counts as holding the ticket when TryGetTicket returns non-null.
                    // Single throws unless exactly one patient model holds it.
                    var modelToRemove = _mapModels.Single(
                        x => x.Value.TryGetTicket(ticketIdentity) is not null
                    ).Value;
                    var modelToAddTo = _unmatchedPatientModel;
                    return _MoveTicketBetweenModels(fn, modelToRemove, modelToAddTo);
                }
            }

            /// <summary>
            /// This method is static and takes no lock, so callers must already hold _lock. The
            /// function runs before AddTicket, which lets it detach the ticket from the source and
            /// restate its patient details before the ticket lands in the target.
            /// </summary>
            private static PatientThreadTicketModel _MoveTicketBetweenModels(
                Func<
                    PatientThreadTicketModel,
                    PatientThreadPatientDetails?,
                    PatientThreadTicketDetails
                > fnDetachAndUpdate,
                PatientThreadTicketModel modelToRemoveTicketFrom,
                PatientThreadTicketModel modelToAddTicketTo
            )
            {
                // When the target is the unmatched model, Patient is whatever that model holds. It
                // is null as first constructed.
                var updated = fnDetachAndUpdate(modelToRemoveTicketFrom, modelToAddTicketTo.Patient);
                modelToAddTicketTo.AddTicket(updated);
                return modelToAddTicketTo;
            }

            /// <summary>
            /// Allows updates to PatientThreadTicketModels.
            /// Returns the new model,
            /// in case caller wants the values without
            /// having to re-locate them again.
            /// </summary>
            public PatientThreadTicketModel UpdateThreadForEmailConversation(
                string caseReference,
                Func<PatientThreadTicketModel, PatientThreadTicketModel> fnUpdate
            )
            {
                lock (_lock)
                {
                    // When no patient's conversations carry the case reference, SingleOrDefault
                    // returns a default pair whose Key is null. It throws if two or more patients
                    // carry that reference.
                    var kvp = _mapModels.SingleOrDefault(
                        x => x.Value
                             .EmailConversations.Conversations.Value
                             .Any(c => c.CaseReference == caseReference)
                    );

                    // The update falls back to the unmatched model whenever no patient matches,
                    // even if the unmatched model lacks that conversation too.
                    if (kvp.Key is null)
                    {
                        _unmatchedPatientModel = fnUpdate(_unmatchedPatientModel);
                        return _unmatchedPatientModel;
                    }

                    var updated = fnUpdate(kvp.Value);
                    _mapModels[kvp.Key] = updated;
                    return updated;
                }
            }

            /// <summary>
            /// Updates the stored details of the patient, starting
            /// from the patient's thread model details if there is one,
            /// otherwise from the previously stored details.
            /// </summary>
            public void UpdatePatient(
                PatientIdentity patient,
                Func<PatientThreadPatientDetails, PatientThreadPatientDetails> fnUpdate
            )
            {
                lock (_lock)
                {
                    var existingModelKVP = _mapModels.SingleOrDefault(
                        x => x.Key.IdentifiesSamePatient(patient)
                    );

                    var patientModelKVP = _mapPatients.SingleOrDefault(
                        x => x.Key.IdentifiesSamePatient(patient)
                    );

                    // A patient with a thread model starts from that model's Patient, and
                    // otherwise from _mapPatients. If neither exists, fnUpdate receives null.
                    var updated = fnUpdate(existingModelKVP.Value?.Patient ?? patientModelKVP.Value);

                    // The entry is stored under the argument key. A key that IdentifiesSamePatient
                    // but is not dictionary-equal would otherwise remain as a second entry, so it
                    // is removed first.
                    if (patientModelKVP.Value is not null)
                        _mapPatients.Remove(patientModelKVP.Key);

                    _mapPatients[patient] = updated;
                }
            }

            /// <summary>
            /// This lock guards _mapModels, _mapPatients and _unmatchedPatientModel together.
            /// </summary>
            private readonly object _lock = new object(); 
            /// <summary>
            /// Keys are compared through IdentifiesSamePatient in every lookup above, never through
            /// TryGetValue.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<
                PatientIdentity,
                PatientThreadTicketModel
            > _mapModels =
                new System.Collections.Generic.Dictionary<
                    PatientIdentity,
                    PatientThreadTicketModel
                >();
            private readonly System.Collections.Generic.Dictionary<
                PatientIdentity,
                PatientThreadPatientDetails
            > _mapPatients =
                new System.Collections.Generic.Dictionary<
                    PatientIdentity,
                    PatientThreadPatientDetails
                >();

            /// <summary>
            /// The model starts with a null patient, no tickets and no conversations. Update
            /// methods replace it with whatever model their function returns.
            /// </summary>
            private PatientThreadTicketModel _unmatchedPatientModel =
                new PatientThreadTicketModel(
                    null,
                    ImmutableArray<TicketState>.Empty,
                    ExternalEmailConversationCollection.Empty
                );
        }

        private class EmailDataStore
        {
            public ImmutableArray<ExternalEmailContact> GetAllContacts()
            {
                lock(_lock)
                {
                    // The values are copied into an immutable array while the lock is held, so
                    // callers can enumerate the array without holding the lock.
                    return _contacts.Values.ToImmutableArray();
                }
            }

            public void UpdateContacts(System.Collections.Generic.IEnumerable<ExternalEmailContact> contacts)
            {
                lock(_lock)
                {
                    // A null sequence is ignored. An empty one changes nothing.
                    if (contacts == null) return;

                    contacts.ForEach(contact =>
                    {
                        // The indexer overwrites any existing entry, so when the input repeats an
                        // email the last contact wins. Keys use the default ordinal string
                        // comparer, so emails differing only in case are kept apart.
                        this._contacts[contact.Email] = contact;
                    });
                }
            }

            public void RemoveContact(ExternalEmailContact contact)
            {
                lock (_lock)
                {
                    // Only the email is used to find the entry, and removing an absent email does
                    // nothing.
                    this._contacts.Remove(contact.Email);
                }
            }

            private readonly object _lock = new object();
            private System.Collections.Generic.Dictionary<string, ExternalEmailContact> _contacts = new System.Collections.Generic.Dictionary<string, ExternalEmailContact>();
        }
    }
}
