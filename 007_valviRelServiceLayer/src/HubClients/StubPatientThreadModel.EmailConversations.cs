/*
 * Simulates external e-mail conversations inside patient thread ticket models held in an in-memory
 * ticket store. The builder methods return functions that take a PatientThreadTicketModel, clone
 * it, and add, change or remove the conversation matching a case reference; callers hand these
 * functions to the store's update methods, which apply them and return the updated model. Incoming
 * replies are fabricated with a fixed body and passed on through _OnNextConversationUpdate.
 * Mark-as-read and archive requests find a conversation by its conversation id across every stored
 * model and answer with one ConversationUpdate per message followed by one per event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.ClinicianMessaging.Contract;
using Valvirel.ClinicianMessaging.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.DTO.ExternalEmail.ExternalEmailMessages;
using valviRel.Shared.DTO.SearchResults;
using valviRel.Shared.Patient;
using ArchiveRequest = Valvirel.ClinicianMessaging.PublicDto.ArchiveRequest;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        /// <summary>
        /// A null input gives null. Otherwise each upload becomes one attachment with a freshly
        /// generated id and the upload's file name as display name; no other upload field is
        /// carried over.
        /// </summary>
        private static ImmutableArray<ExternalEmailAttachment>? _MapAttachments(
            ImmutableArray<ExternalEmailAttachmentUpload>? attachmentUploads)
        {
            if (attachmentUploads == null) return null;

            return attachmentUploads.Value.ToImmutableArray(x => new ExternalEmailAttachment { Id = _GenId, DisplayName = x.FileName });
        }


        /// <summary>
        /// Takes the contact and subject from the initial request and always creates an unread
        /// state for the current user.
        /// </summary>
        private void _AddIncomingEmailToConversation(ExternalEmailSendInitialRequest requestData, PatientIdentity patientIdentity, string caseRef, string conversationId)
        {
            _AddIncomingEmailToConversation(requestData.Recipient, requestData.Subject, patientIdentity, caseRef, conversationId, true);
        }


        /// <summary>
        /// The reply's sender is the contact the original e-mail went to, and its recipient is the
        /// current user. The message is stored under caseRef in the patient's thread and then
        /// published together with the updated conversation.
        /// </summary>
        private void _AddIncomingEmailToConversation(
            ExternalEmailContact recipient,
            string subject,
            PatientIdentity patientIdentity,
            string caseRef,
            string conversationId,
            bool currentUserNotified)
        {
            // With currentUserNotified set, the message gets one unread state for the current
            // user, so _UnreadEmailMessageIds lists it. Without it there are no user states, and
            // the message never counts as unread for anyone.
            var userStates = currentUserNotified
                ? ImmutableArray.Create(new ExternalEmailUserState
                { UserId = _currentUser.ValviRelId, HasRead = false, ReadAt = null })
                : ImmutableArray<ExternalEmailUserState>.Empty;
            
            // The reply always has the same body, is received now, has no attachments or other
            // recipients, and starts out not written to the record.
            var em = new ExternalEmailMessageItem
            {
                Type = ExternalEmailMessageType.Incoming,
                Incoming = new ExternalEmailIncomingMessage
                {
                    MessageBody = new MessageBody
                    {
                        MainMessage = "This a reply to your initial email!\nThanks\nAn external care giver"
                    },

                    ReceivedTime = DateTimeOffset.UtcNow,

                    Recipient = _currentUser,
                    
                    Sender = recipient,
                    Id = _GenId,
                    Attachments = ImmutableArray<ExternalEmailAttachment>.Empty,
                    WriteToRecordState = new ExternalEmailWriteToRecordState { HasWrittenToRecord = false },
                    UserStates = userStates,
                    OtherRecipients = ImmutableArray<ExternalEmailContact>.Empty,
                    EmailConversationId = conversationId
                }
            };
            
            // The update function appends the message to the conversation for caseRef. If there is
            // no such conversation, it creates one that uses conversationId and subject.
            var result = _storePatientTickets.UpdateThreadForPatient(patientIdentity, _AddEmailItemsToThread(caseRef, subject, conversationId, em));

            // Single needs exactly one conversation with this case reference in the returned
            // model. The update above has just created or extended it.
            _OnNextConversationUpdate(em, result.EmailConversations.Conversations.Value.Single(x => x.CaseReference == caseRef));
        }

        // An incoming e-mail from a random contact starts a new conversation in the patient's thread.
        private void _GenerateInitialEmailCollection(Valvirel.Ticket.PublicDto.UpdatePatientsPatient patient, Random rand) =>
            _GenerateNewSolveLinMessages(valviRel.Shared.Classes.PatientIdentityMapper.MapToPatientId(patient.PatientExternalIdentity), rand);

        /// <summary>
        /// Picks a random stored contact and opens a new conversation with a fresh generated case
        /// reference. The conversation id is rand.Next(1000) as text, so it is between "0" and
        /// "999".
        /// </summary>
        private void _GenerateNewSolveLinMessages(PatientIdentity patientIdentity, Random rand)
        {
            var contacts = _storeEmailData.GetAllContacts();
            // The early return is needed because rand.Next(0) returns 0, and contacts[0] on an
            // empty array would throw.
            if (contacts.IsEmpty)
            {
                return;
            }

            // Example: with three contacts, rand.Next(3) selects index 0, 1 or 2, and a result of
            // 42 from rand.Next(1000) gives conversation id "42".
            _AddIncomingEmailToConversation(contacts[rand.Next(contacts.Length)], "Patient query", patientIdentity, _GenId, rand.Next(1000).ToString(), true);
        }

        // The incoming e-mail messages the current user has not read yet.
        private ImmutableArray<string> _UnreadEmailMessageIds() =>
            _storePatientTickets.GetAllModels()
                .SelectMany(m => m.EmailConversations.Conversations ?? ImmutableArray<ExternalEmailConversation>.Empty)
                .SelectMany(c => c.Messages ?? ImmutableArray<ExternalEmailMessageItem>.Empty)
                .Where(m => m.Incoming?.UserStates?.Any(s => s.UserId == _currentUser.ValviRelId && s.HasRead != true) == true)
                .Select(m => m.Incoming.Id)
                .ToImmutableArray();

        /// <summary>
        /// Builds the store update that appends items to the conversation matching caseReference.
        /// When that conversation already exists, subject and conversationId are ignored. A new
        /// conversation takes the model's patient, a "to assign" group assignee and no events.
        /// </summary>
        private Func<PatientThreadTicketModel, PatientThreadTicketModel> _AddEmailItemsToThread(
            string caseReference,
            string subject,
            string conversationId,
            params ExternalEmailMessageItem[] items)
        {
            return existing =>
            {
                // All changes are made on the clone, and the clone is what the function returns to
                // the store.
                var ret = _Clone(existing);

                // Value requires the model's Conversations array to be set. Accessing it on a null
                // nullable ImmutableArray throws.
                var conversations = ret.EmailConversations.Conversations.Value;

                var conversation = conversations
                    .FirstOrDefault(x => x.CaseReference == caseReference);

                if (conversation != null)
                {
                    // New items go after the existing messages, so their order is kept.
                    conversation.Messages = conversation.Messages.Value
                        .AddRange(items);
                }
                else
                {
                    conversation = new ExternalEmailConversation 
                    { 
                        EmailConversationId = conversationId, 
                        CaseReference = caseReference, 
                        ConversationSubject = subject, 
                        Messages = items.ToImmutableArray(),
                        PatientThreadPatient = ret.Patient,
                        Assignee = _CreateToAssignUserGroupAssignee(),
                        Events = ImmutableArray<ConversationEvent>.Empty
                    };
                    
                    // ImmutableArray.Add returns a new array, so the result has to be assigned
                    // back; otherwise the new conversation would be dropped.
                    ret.EmailConversations.Conversations = conversations.Add(conversation);
                }

                return ret;
            };

        }

        /// <summary>
        /// Finds the message whose outgoing or incoming id equals EmailId in the conversation for
        /// the case reference. It flags that message as written to the record, then publishes the
        /// updated message and conversation.
        /// </summary>
        private void _MarkEmailAsWrittenToRecord(ExternalEmailMarkAsWrittenToRecordRequest requestData)
        { 
            var caseRef = requestData.CaseReference;

            var result = _storePatientTickets
                .UpdateThreadForEmailConversation(
                    caseRef, 
                    _UpdateEmailItemsInTicketModel(
                        caseRef, 
                        item =>
                        {
                            // The outgoing side is checked first. A null Outgoing makes the ?.
                            // comparison false, so the incoming side is tried next. The record
                            // state gets the current UTC time and the writer id "1".
                            if (((ExternalEmailMessage)item.Outgoing)?.Id == requestData.EmailId)
                            {
                                ((ExternalEmailMessage)item.Outgoing).WriteToRecordState = new ExternalEmailWriteToRecordState
                                {
                                    HasWrittenToRecord = true, WriteTime = new DateTimeOffset(DateTime.UtcNow), WrittenByUserId = "1"
                                };
                            }
                            else if (((ExternalEmailMessage)item.Incoming)?.Id == requestData.EmailId)
                            {
                                ((ExternalEmailMessage)item.Incoming).WriteToRecordState = new ExternalEmailWriteToRecordState
                                {
                                    HasWrittenToRecord = true, WriteTime = new DateTimeOffset(DateTime.UtcNow), WrittenByUserId = "1"
                                };
                            }

                            // Every item is returned as it came in: the matching one is changed in
                            // place, and the rest are unchanged.
                            return item;
                        })
                )
                .EmailConversations.Conversations.Value
                .Single(x => x.CaseReference == caseRef);
            
            // Each message is identified by its outgoing id when one is present, otherwise by its
            // incoming id. Single needs exactly one match, so a message must exist with the
            // requested id.
            var updatedItem = result.Messages.Value.Single(
                x => (x.Outgoing?.Id ?? x.Incoming.Id) == requestData.EmailId);
            
            _OnNextConversationUpdate(updatedItem, result);
        }

        /// <summary>
        /// Marks as read, for the current user only, the incoming messages listed in
        /// IncomingMessageIds and the events listed in EventIds. The result holds an update for
        /// every message and every event of the conversation, including ones that were not changed.
        /// </summary>
        private ConversationUpdateCollection _MarkAsRead(string conversationId, MarkAsReadRequest request)
        {
            var conversation = _storePatientTickets
                .GetAllModels()
                .SelectMany(x => x.EmailConversations.Conversations.Value)
                .FirstOrDefault(x => x.EmailConversationId == conversationId);
                
            // An unknown conversation id gives an empty collection and changes nothing.
            if (conversation == null) return ConversationUpdateCollection.Empty;
            
            // One timestamp is taken for the whole call, so every state marked here gets the same
            // ReadAt.
            var now = DateTimeOffset.UtcNow;
            
            var messageEvents = conversation.Messages.Value.Select<ExternalEmailMessageItem, ConversationUpdate>(
                _item =>
                {
                    // The read flags are set through the clone, and the clone is what the update
                    // carries. The id check below reads the original item.
                    var item = _Clone(_item);
                    
                    // Outgoing-only items fail this check and are returned without changes.
                    // IncomingMessageIds.Value requires the request list to be set.
                    if (_item.Incoming != null &&
                      request.IncomingMessageIds.Value.Contains(_item.Incoming.Id))
                    {
                        // Only the current user's states that are still unread change. Example:
                        // states for user A (unread) and the current user (read at T1) stay as
                        // they are, and ReadAt remains T1.
                        item.Incoming.UserStates.Value
                            .Where(x => x.UserId == _currentUser.ValviRelId && !x.HasRead)
                            .ForEach(
                                x =>
                                {
                                    x.HasRead = true;
                                    x.ReadAt = now;
                                });
                    }

                    return new ConversationUpdate
                    {
                        OrganisationId = _organisationId,
                        ConversationId = conversation.EmailConversationId,
                        CaseReference = conversation.CaseReference,
                        ConversationSubject = conversation.ConversationSubject,
                        PatientThreadPatientId = conversation.PatientThreadPatient,
                        ConversationIsArchived = conversation.IsArchived ?? false,
                        Message = item,
                        Assignee = conversation.Assignee,
                        Event = null
                    };
                }
            ).ToList();
            
            var conversationEvents = new List<ConversationUpdate>();
            
            // Unlike messages, events are marked directly on the objects held by the stored
            // conversation.
            foreach (var _event in conversation.Events)
            {
                // Events that are not in EventIds still produce an update; their read state is
                // simply left as it was.
                if (request.EventIds.Contains(_event.Id))
                {
                    _event.EventNotifications.Where(x => x.UserId == _currentUser.ValviRelId && !x.HasRead)
                        .ForEach(
                            x =>
                            {
                                x.HasRead = true;
                                x.ReadAt = now;
                            });
                }
                
                // Cloned after marking, so the update carries the stored event's read state.
                var ev = _Clone(_event);

                conversationEvents.Add(
                    new ConversationUpdate
                    {
                        OrganisationId = _organisationId,
                        ConversationId = conversation.EmailConversationId,
                        CaseReference = conversation.CaseReference,
                        ConversationSubject = conversation.ConversationSubject,
                        PatientThreadPatientId = conversation.PatientThreadPatient,
                        ConversationIsArchived = conversation.IsArchived ?? false,
                        Message = null,
                        Assignee = conversation.Assignee,
                        Event = ev
                    }
                );
            }
            
            // All message updates come before all event updates. Within each group, the
            // conversation's own order is kept.
            var ret = new ConversationUpdateCollection { Updates = messageEvents.Concat(conversationEvents).ToImmutableArray() };

            return ret;
        }

        /// <summary>
        /// Always returns a response with an empty conversation list.
        /// </summary>
        private static GetConversationsResponse _GetConversationsResponse()
        {
            return new GetConversationsResponse
            {
                Conversations = Array.Empty<ConversationSummary>()
            };
        }


        /// <summary>
        /// Builds the update collection with the conversation flagged as archived.
        /// </summary>
        private ConversationUpdateCollection _MarkEmailAsArchived(string conversationId, ArchiveRequest requestData)
        {
            return _UpdateArchiveStatus(conversationId, requestData, true);
        }


        /// <summary>
        /// Builds the update collection with the conversation flagged as not archived.
        /// </summary>
        private ConversationUpdateCollection _MarkEmailAsUnarchived(string conversationId, ArchiveRequest requestData)
        {
            return _UpdateArchiveStatus(conversationId, requestData, false);
        }


        /// <summary>
        /// Each update is built from the stored conversation, with ConversationIsArchived set to
        /// isArchived. Unknown conversation ids give an empty collection.
        /// </summary>
        private ConversationUpdateCollection _UpdateArchiveStatus(
            string conversationId,
            ArchiveRequest request,
            bool isArchived)
        {
            var conversation = _storePatientTickets
                .GetAllModels()
                .SelectMany(x => x.EmailConversations.Conversations.Value)
                .FirstOrDefault(x => x.EmailConversationId == conversationId);
                
            if (conversation == null) return ConversationUpdateCollection.Empty;

            var messageEvents = conversation.Messages.Value.Select(
                _item =>
                {
                    // Messages are cloned before they go into an update. Events below are passed
                    // as the stored objects themselves.
                    var item = _Clone(_item);

                    return new ConversationUpdate
                    {
                        OrganisationId = _organisationId,
                        ConversationId = conversation.EmailConversationId,
                        CaseReference = conversation.CaseReference,
                        ConversationSubject = conversation.ConversationSubject,
                        PatientThreadPatientId = conversation.PatientThreadPatient,
                        ConversationIsArchived = isArchived,
                        Message = item,
                        Assignee = conversation.Assignee,
                        Event = null
                    };
                }
            ).ToList();
            
            var updatedEvents = new List<ConversationUpdate>();
            
            foreach (var _event in conversation.Events)
            {
                updatedEvents.Add(new ConversationUpdate
                {
                    OrganisationId = _organisationId,
                    ConversationId = conversation.EmailConversationId,
                    CaseReference = conversation.CaseReference,
                    ConversationSubject = conversation.ConversationSubject,
                    PatientThreadPatientId = conversation.PatientThreadPatient,
                    ConversationIsArchived = isArchived,
                    Message = null,
                    Assignee = conversation.Assignee,
                    Event = _event
                });
            }
            
            var ret = new ConversationUpdateCollection
            {
                Updates = messageEvents.Concat(updatedEvents).ToImmutableArray()
            };

            return ret;
        }


        /// <summary>
        /// Builds a store update for the conversation matching caseReference. If it exists, only
        /// its patient details are replaced and the other arguments are ignored. If not, a
        /// conversation is created from all the given values.
        /// </summary>
        private Func<PatientThreadTicketModel, PatientThreadTicketModel> _UpdatePatientForEmailConversationInTicketModel(
            string caseReference,
            string subject,
            string conversationId,
            PatientThreadPatientDetails patient,
            ImmutableArray<ExternalEmailMessageItem> items,
            ImmutableArray<ConversationEvent> assignedEvents,
            Assignee assignee)
        {
            return existing =>
            {
                var ret = existing.Clone();

                // Conversations is kept nullable here. The Value calls below still throw if it was
                // never set.
                var conversations = ret.EmailConversations.Conversations;

                var conversation = conversations.Value
                    .FirstOrDefault(x => x.CaseReference == caseReference);

                if (conversation != null)
                {
                    conversation.PatientThreadPatient = patient;
                   
                }
                else
                {
                    conversation = new ExternalEmailConversation 
                    {
                        EmailConversationId = conversationId, 
                        CaseReference = caseReference, 
                        ConversationSubject = subject, 
                        Messages = items,
                        PatientThreadPatient = patient,
                        Assignee = assignee,
                        Events = assignedEvents
                    };
                    // The array returned by Add replaces the model's conversations; the original
                    // array is left unchanged.
                    ret.EmailConversations.Conversations = conversations.Value.Add(conversation);
                }

                return ret;
            };
        }


        /// <summary>
        /// Builds a store update that drops the first conversation matching caseReference. If none
        /// matches, the cloned model is returned unchanged.
        /// </summary>
        private Func<PatientThreadTicketModel, PatientThreadTicketModel> _RemoveConversationFromTicketModel(
            string caseReference)
        {
            return existing =>
            {
                var ret = existing.Clone();
                var conversations = ret.EmailConversations.Conversations.Value;
                var conversation = conversations.FirstOrDefault(x => x.CaseReference == caseReference);

                if (conversation != null)
                {
                    // ImmutableArray.Remove removes the first element equal to the one found and
                    // returns a new array, which is assigned back.
                    ret.EmailConversations.Conversations = conversations.Remove(conversation);
                }

                return ret;
            };
        }


        /// <summary>
        /// Works like _AddEmailItemsToThread, with two differences. An existing conversation also
        /// gets assignedEvents appended and its assignee replaced. A new conversation uses the
        /// given assignee and events.
        /// </summary>
        private Func<PatientThreadTicketModel, PatientThreadTicketModel> _AddEmailItemsToTicketModel(
            string caseReference,
            string subject,
            string conversationId,
            Assignee assignee,
            ConversationEvent[] assignedEvents,
            params ExternalEmailMessageItem[] items)
        {
            return existing =>
            {
                var ret = existing.Clone();
                var conversations = ret.EmailConversations.Conversations.Value;

                var conversation = conversations
                    .FirstOrDefault(x => x.CaseReference == caseReference);

                if (conversation != null)
                {
                    conversation.Messages = conversation.Messages.Value
                        .AddRange(items);
                    // Events is used without Value, so it is not a nullable array like Messages.
                    conversation.Events = conversation.Events.AddRange(assignedEvents);
                    conversation.Assignee = assignee;
                }
                else
                {
                    conversation = new ExternalEmailConversation
                    {
                        EmailConversationId = conversationId,
                        CaseReference = caseReference,
                        ConversationSubject = subject,
                        Messages = items.ToImmutableArray(),
                        PatientThreadPatient = ret.Patient,
                        Assignee = assignee,
                        Events = assignedEvents.ToImmutableArray()
                    };
                    ret.EmailConversations.Conversations = conversations.Add(conversation);
                }

                return ret;
            };
        }


        /// <summary>
        /// Builds a store update that passes every message of the matching conversation through
        /// fnUpdateItem. The results replace the messages in the same order. With no matching
        /// conversation, the clone is returned unchanged.
        /// </summary>
        private Func<PatientThreadTicketModel, PatientThreadTicketModel> _UpdateEmailItemsInTicketModel(
            string caseReference,
            Func<ExternalEmailMessageItem, ExternalEmailMessageItem> fnUpdateItem)
        {
            return existing =>
            {
                var ret = existing.Clone();
                var conversation = ret.EmailConversations.Conversations.Value
                    .FirstOrDefault(x => x.CaseReference == caseReference);

                if (conversation != null)
                {
                    conversation.Messages = conversation.Messages
                        .Value.Select(fnUpdateItem)
                        .ToImmutableArray();
                }

                return ret;
            };
        }
        
    }
}
