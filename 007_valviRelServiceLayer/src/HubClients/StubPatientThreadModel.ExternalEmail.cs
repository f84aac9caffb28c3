/*
 * Stub handlers for the external email feature, serving sends, contacts, metadata and lookup lists
 * from in-process stores with fixed or random data. Sending builds an outgoing message item,
 * merges it into a patient's ticket model through _storePatientTickets, reads the updated
 * conversation back and passes both to _OnNextConversationUpdate. Contact methods find a contact
 * in _storeEmailData, change its fields and write it back through UpdateContacts, returning null
 * when nothing matches. Metadata methods draw small random integers and map them to fixed text
 * through switch helpers, so repeated calls can give different results. Institution and service
 * ids in contact requests are resolved against fixed lists that are rebuilt on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.DTO.ExternalEmail.ExternalEmailMessages;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        /// <summary>
        /// Starts a new conversation: generates a case reference and conversation id, adds the
        /// outgoing email to the patient's thread, makes sure the recipient is a stored contact,
        /// then adds incoming items so the thread has traffic. The response carries the message id,
        /// case reference and conversation id that later replies use.
        /// </summary>
        private ExternalEmailSentResponse _SendInitialEmail(
            ExternalEmailSendInitialRequest requestData)
        {
            var caseRef = _GenId;
            // Next(1000) gives a value from 0 to 999, so an id such as "417"; ids can repeat
            // across calls.
            var emailConversationId = new Random().Next(1000).ToString();

            var outgoingEmail = new ExternalEmailMessageItem
            {
                Type = ExternalEmailMessageType.Outgoing,
                Outgoing = new ExternalEmailOutgoingMessage
                {
                    MessageBody = new MessageBody
                    {
                        MainMessage = requestData.BodyTextContent
                    },
                    SentTime = DateTimeOffset.UtcNow,
                    Recipient = requestData.Recipient,
                    Sender = _currentUser,
                    Id = _GenId,
                    WriteToRecordState = new ExternalEmailWriteToRecordState
                    {
                        HasWrittenToRecord = false
                    },
                    UserStates = ImmutableArray<ExternalEmailUserState>.Empty,
                    OtherRecipients = ImmutableArray<ExternalEmailContact>.Empty,
                    EmailConversationId = emailConversationId
                }
            };

            // Its return value is discarded; it runs before the patient's thread is updated below.
            _GetOrAddTicketModelByExternalId(requestData.PatientId);

            var patientId = PatientIdentityMapper.MapToPatientId(requestData.PatientId);
            // The new conversation is built with the generated case reference, the request
            // subject, assignee 0, no events and the single outgoing item.
            var updatedTicketModel = _storePatientTickets.UpdateThreadForPatient(
                patientId,
                _AddEmailItemsToTicketModel(
                    caseRef,
                    requestData.Subject,
                    emailConversationId,
                    _CreateUserAssignee(0),
                    Array.Empty<ConversationEvent>(),
                    new[] { outgoingEmail }));

            // Single throws if no conversation, or more than one, has this case reference, so
            // caseRef must be unique within the patient's model.
            var updatedConversation = updatedTicketModel
                .EmailConversations
                .Conversations
                .Value
                .Single(x => x.CaseReference == caseRef);

            _OnNextConversationUpdate(outgoingEmail, updatedConversation);

            // Storing this contact first means the lookup below finds its email, so no second
            // contact is created for the same address.
            if (requestData.Recipient.Email == _existingContactForAnotherOrg.Email)
            {
                _storeEmailData.UpdateContacts(ImmutableArray.Create(_existingContactForAnotherOrg));
            }

            // The email match here is ordinal and case-sensitive, so "A@x" and "a@x" count as
            // different contacts.
            if (_storeEmailData.GetAllContacts().FirstOrDefault(x => x.Email == requestData.Recipient.Email) == null)
            {
                var newContact = new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    Email = requestData.Recipient.Email,
                    DisplayName = requestData.Recipient.DisplayName
                };

                _storeEmailData.UpdateContacts(ImmutableArray.Create(newContact));
            }

            // Both calls take the same arguments; they run after the outgoing item is stored, so
            // they are added to the conversation already holding it.
            _AddIncomingEmailToConversation(requestData, patientId, caseRef, emailConversationId);
            _AddIncomingEmailToConversation(requestData, patientId, caseRef, emailConversationId);

            return new ExternalEmailSentResponse
            {
                Id = outgoingEmail.Outgoing.Id,
                CaseReference = caseRef,
                EmailConversationId = emailConversationId
            };
        }

        /// <summary>
        /// Adds an outgoing reply to an existing conversation found by case reference across all
        /// patients' models. The request's case reference must match a stored conversation: if none
        /// does, conversation is null and reading its subject throws NullReferenceException.
        /// </summary>
        private ExternalEmailSentResponse _SendReplyEmail(
            ExternalEmailSendReplyRequest requestData)
        {
            var caseRef = requestData.CaseReference;

            var conversation = _storePatientTickets
                .GetAllModels()
                .SelectMany(x => x.EmailConversations.Conversations.Value)
                .FirstOrDefault(x => x.CaseReference == caseRef);

            var outgoingEmail = new ExternalEmailMessageItem
            {
                Type = ExternalEmailMessageType.Outgoing,
                Outgoing = new ExternalEmailOutgoingMessage
                {
                    MessageBody = new MessageBody
                    {
                        MainMessage = requestData.BodyTextContent
                    },
                    SentTime = DateTimeOffset.UtcNow,
                    Recipient = requestData.Recipient,
                    Sender = _currentUser,
                    Id = _GenId,
                    WriteToRecordState = new ExternalEmailWriteToRecordState
                    {
                        HasWrittenToRecord = false
                    },
                    UserStates = ImmutableArray<ExternalEmailUserState>.Empty,
                    OtherRecipients = ImmutableArray<ExternalEmailContact>.Empty
                }
            };

            // The subject and conversation id are copied from the existing conversation so the
            // merged item lands in the same thread.
            _storePatientTickets.UpdateThreadForEmailConversation(
                caseRef,
                _AddEmailItemsToTicketModel(
                    caseRef,
                    conversation.ConversationSubject,
                    conversation.EmailConversationId,
                    _CreateUserAssignee(0),
                    Array.Empty<ConversationEvent>(),
                    new[] { outgoingEmail }));

            // The update's result is not used, so the conversation is looked up again to get the
            // version that holds the new reply.
            var updatedConversation = _storePatientTickets
                .GetAllModels()
                .SelectMany(x => x.EmailConversations.Conversations.Value)
                .FirstOrDefault(x => x.CaseReference == caseRef);

            _OnNextConversationUpdate(outgoingEmail, updatedConversation);

            return new ExternalEmailSentResponse
            {
                Id = outgoingEmail.Outgoing.Id,
                CaseReference = caseRef,
                EmailConversationId = conversation.EmailConversationId
            };
        }

        /// <summary>
        /// Updates notes, display name and the organisation row version of a contact matched by id,
        /// ignoring case. Returns null when no contact has that id, without touching the store.
        /// </summary>
        private UpdateOrganisationContactDataResponse _UpdateOrganisationContact(
            string contactId,
            UpdateOrganisationContactDataRequest request)
        {
            var updatedContact = _storeEmailData.GetAllContacts().FirstOrDefault(
                c => c.Id.Equals(contactId, StringComparison.OrdinalIgnoreCase));

            if (updatedContact != null)
            {
                updatedContact.Notes = request.Notes;
                updatedContact.DisplayName = request.DisplayName;
                updatedContact.OrganisationContactDataRowVersionBase64 = request.RowVersionBase64;
                _storeEmailData.UpdateContacts(ImmutableArray.Create(updatedContact));
                return new UpdateOrganisationContactDataResponse { Contact = updatedContact };
            }

            return null;
        }

        /// <summary>
        /// A missing emailAddress key becomes an empty string; the match ignores case, and Contact
        /// is null when nothing matches.
        /// </summary>
        private GetContactResponse _GetContactByEmailAddress(
            ImmutableDictionary<string, string> queryParams)
        {
            var emailAddress = queryParams.GetValueOrDefault("emailAddress", string.Empty);

            return new GetContactResponse
            {
                Contact = _storeEmailData.GetAllContacts().FirstOrDefault(
                    c => c.Email.Equals(emailAddress, StringComparison.OrdinalIgnoreCase))
            };
        }

        /// <summary>
        /// Creates a contact unless one already exists. Order matters: a stored contact with the
        /// same email (case-sensitive) is returned as it is, ignoring the request's other fields;
        /// the conflict contact is returned without being stored; otherwise a new contact gets a
        /// unique id and is saved.
        /// </summary>
        private ExternalEmailContact _AddContact(AddContactRequest request)
        {
            if (request.DisplayName == "Bang")
            {
                // Thrown to test how GP handles errors when updating data in Stub mode
                throw new Exception("Mock internal server error");
            }

            // An InstitutionId or ServiceId outside the fixed lists yields null, so the contact is
            // saved with no institution or service.
            var institution = _GetInstitutions()
                .Institutions
                .FirstOrDefault(i => i.Id == request.InstitutionId);
            var service = _GetServices()
                .Services
                .FirstOrDefault(s => s.Id == request.ServiceId);

            var existingContact = _storeEmailData
                .GetAllContacts()
                .FirstOrDefault(x => x.Email == request.EmailAddress);

            if (existingContact != null)
            {
                return existingContact;
            }

            if (request.EmailAddress == _conflictContact.Email)
            {
                return _conflictContact;
            }

            var contact = new ExternalEmailContact
            {
                Id = _GetUniqueId(),
                Email = request.EmailAddress,
                DisplayName = request.DisplayName,
                Notes = request.Notes,
                Service = service,
                Institution = institution,
                PhoneNumber = request.PhoneNumber,
                WebsiteUrl = request.WebsiteUrl
            };

            _storeEmailData.UpdateContacts(ImmutableArray.Create(contact));

            return contact;
        }

        /// <summary>
        /// Overwrites every editable field of a contact matched by id, ignoring case, including
        /// both row versions taken straight from the request. The search also covers
        /// _conflictContact through ConcatItems, so its id can be matched as well. Returns null
        /// when no id matches.
        /// </summary>
        private ExternalEmailContact _UpdateContact(
            string contactId,
            UpdateContactRequest request)
        {
            if (request.DisplayName == "Bang")
            {
                // Thrown to test how GP handles errors when updating data in Stub mode
                throw new Exception("Mock internal server error");
            }

            var updatedContact = _storeEmailData
                .GetAllContacts()
                .ConcatItems(_conflictContact)
                .FirstOrDefault(c => c.Id.Equals(contactId, StringComparison.OrdinalIgnoreCase));

            var institution = _GetInstitutions()
                .Institutions
                .FirstOrDefault(i => i.Id == request.InstitutionId);

            var service = _GetServices()
                .Services
                .FirstOrDefault(s => s.Id == request.ServiceId);

            if (updatedContact != null)
            {
                // Unmatched institution or service ids set these to null, clearing any earlier
                // value.
                updatedContact.Institution = institution;
                updatedContact.Service = service;
                updatedContact.DisplayName = request.DisplayName;
                updatedContact.Notes = request.Notes;
                updatedContact.PhoneNumber = request.PhoneNumber;
                updatedContact.WebsiteUrl = request.WebsiteUrl;
                updatedContact.RowVersionBase64 = request.RowVersionBase64;
                updatedContact.OrganisationContactDataRowVersionBase64 = request.OrganisationContactDataRowVersionBase64;
                _storeEmailData.UpdateContacts(ImmutableArray.Create(updatedContact));

                return updatedContact;
            }

            return null;
        }

        /// <summary>
        /// Only the address equal to _ndrContact.Email gets NDR details, dated 90 days before now;
        /// any other address, including a missing one, gets a response with no details set.
        /// </summary>
        private GetNdrContactResponse _GetNdrDetails(
            ImmutableDictionary<string, string> queryParams)
        {
            var emailAddress = queryParams.GetValueOrDefault("emailAddress", string.Empty);

            return emailAddress == _ndrContact.Email
                ? new GetNdrContactResponse { NdrDetails = new NdrDetails { NdrReceivedAt = DateTimeOffset.UtcNow.AddDays(-90) } }
                : new GetNdrContactResponse();
        }

        /// <summary>
        /// Each figure is drawn from 0 to 2, so the switch helpers' fallback arms are never reached
        /// from here.
        /// </summary>
        private static GetContactMetadataResponse _GetContactMetadata()
        {
            var rand = new Random();

            var randomNumberOfMessagesSent = rand.Next(0, 3);
            var numOfMessagesSent = _GetMessagesSentInLastWeek(randomNumberOfMessagesSent);

            var randomOpenedRate = rand.Next(0, 3);
            var openRate = _GetOpenedRate(randomOpenedRate);

            var randomResponseRate = rand.Next(0, 3);
            var responseRate = _GetResponseRate(randomResponseRate);

            // No messages means all three fields show the no-data text, whatever the other draws
            // were.
            if (randomNumberOfMessagesSent == 0)
            {
                return new GetContactMetadataResponse
                {
                    NumberOfMessagesSentToContact = "No data yet",
                    OpenRate = "No data yet",
                    ResponseRate = "No data yet"
                };
            }

            // For example opened 1 and response 2 returns both texts; opened 2 and response 1
            // falls through and hides the open rate.
            if (randomResponseRate >= randomOpenedRate)
            {
                return new GetContactMetadataResponse
                {
                    NumberOfMessagesSentToContact = numOfMessagesSent,
                    OpenRate = openRate,
                    ResponseRate = responseRate
                };
            }

            return new GetContactMetadataResponse
            {
                NumberOfMessagesSentToContact = numOfMessagesSent,
                OpenRate = "No data yet",
                ResponseRate = responseRate
            };
        }

        /// <summary>
        /// Draws 0 to 4 for the message count and, separately, for the response time. 0 gives a
        /// displayable but empty result, 4 hides the metadata, and 1 to 3 fill every field; 3
        /// reaches the helper's fallback text.
        /// </summary>
        private static GetContactDirectoryMetadataResponse _GetContactDirectoryMetadata()
        {
            var rand = new Random();

            var randomNumberOfMessagesSent = rand.Next(0, 5);
            var numOfMessagesSent = _GetMessagesSentInLastWeek(randomNumberOfMessagesSent);

            // The tuple's first item, the badge text, goes to ResponseTimeBadge and the second to
            // AverageResponseTime; a draw of 0 leaves both null.
            var (responseTimeText, averageResponseTime) = _GetDirectoryResponseTime(rand.Next(0, 5));

            if (randomNumberOfMessagesSent == 0)
            {
                return new GetContactDirectoryMetadataResponse
                {
                    CanDisplayMetadata = true
                };
            }

            if (randomNumberOfMessagesSent == 4)
            {
                return new GetContactDirectoryMetadataResponse
                {
                    CanDisplayMetadata = false
                };
            }

            return new GetContactDirectoryMetadataResponse
            {
                CanDisplayMetadata = true,
                NumberOfMessagesSentToContact = numOfMessagesSent,
                NumberOfMessagesBadge = randomNumberOfMessagesSent > 0 ? "Last email sent 1 day ago" : null,
                ResponseTimeBadge = responseTimeText,
                AverageResponseTime = averageResponseTime
            };
        }

        /// <summary>
        /// Maps 0, 1 and 2 to fixed texts; any other value, such as 3 from the directory metadata,
        /// gets the largest count text.
        /// </summary>
        private static string _GetMessagesSentInLastWeek(int rand)
        {
            return rand switch
            {
                0 => "No data yet",
                1 => "1 Solvelin sent in the past month from your practice",
                2 => "36 Solvelins sent in the past month from your practice",
                _ => "Over 50 Solvelins sent in the past month from your practice"
            };
        }

        /// <summary>
        /// Maps 0 to 2 to fixed texts; any other value gets the 14 day text.
        /// </summary>
        private static string _GetOpenedRate(int rand)
        {
            return rand switch
            {
                0 => "No data yet",
                1 => "On average, messages are opened in less than a day",
                2 => "On average, messages are opened in 3 days",
                _ => "On average, messages are opened after 14 days"
            };
        }

        /// <summary>
        /// Maps 0 to 2 to fixed texts; any other value gets the 14 day text.
        /// </summary>
        private static string _GetResponseRate(int rand)
        {
            return rand switch
            {
                0 => "No data yet",
                1 => "On average, messages are responded to in less than a day",
                2 => "On average, messages are responded to in 5 days",
                _ => "On average, messages are responded to after 14 days"
            };
        }

        /// <summary>
        /// Returns (badge, average) text pairs; 0 gives two nulls, and 3 or more share the 14 day
        /// pair.
        /// </summary>
        private static (string Badge, string Text) _GetDirectoryResponseTime(int rand)
        {
            return rand switch
            {
                0 => (null, null),
                1 => ("Usually responds to emails in 1 day", "Average response: 1 day"),
                2 => ("Usually responds to emails in 3 days", "Average response: 3 days"),
                _ => ("Usually responds to emails in 14 days", "Average response: 2 weeks")
            };
        }

        /// <summary>
        /// Changes only institution, service and row version of a contact matched by id, ignoring
        /// case; name, notes and phone stay as they are. Returns null when no contact matches.
        /// </summary>
        private UpdateGlobalContactResponse _UpdateGlobalContact(
            string contactId,
            UpdateGlobalContactRequest request)
        {
            var updatedContact = _storeEmailData.GetAllContacts().FirstOrDefault(
                c => c.Id.Equals(contactId, StringComparison.OrdinalIgnoreCase));

            var institution = _GetInstitutions()
                .Institutions
                .FirstOrDefault(i => i.Id == request.InstitutionId);

            var service = _GetServices()
                .Services
                .FirstOrDefault(s => s.Id == request.ServiceId);

            if (updatedContact != null)
            {
                updatedContact.Institution = institution;
                updatedContact.Service = service;
                updatedContact.RowVersionBase64 = request.RowVersionBase64;
                _storeEmailData.UpdateContacts(ImmutableArray.Create(updatedContact));

                return new UpdateGlobalContactResponse { Contact = updatedContact };
            }

            return null;
        }

        /// <summary>
        /// Removes a contact matched by id, ignoring case, and returns it in the response; returns
        /// null when no id matches, without calling the store.
        /// </summary>
        private UpdateOrganisationContactDataResponse _RemoveEmailContact(string contactId)
        {
            var contactToRemove = _storeEmailData.GetAllContacts().FirstOrDefault(
                c => c.Id.Equals(contactId, StringComparison.OrdinalIgnoreCase));

            if (contactToRemove != null)
            {
                _storeEmailData.RemoveContact(contactToRemove);
                return new UpdateOrganisationContactDataResponse { Contact = contactToRemove };
            }

            return null;
        }

        /// <summary>
        /// The first directory reuses the organisation directory id, so callers can find the
        /// practice's own directory among the three; the other two get their own _GenId values.
        /// </summary>
        private GetSubscribedDirectoriesResponse _GetSubscribedDirectories()
        {
            var directoryOrganisationId = _GenId;

            return new GetSubscribedDirectoriesResponse
            {
                OrganisationDirectoryId = directoryOrganisationId,
                SubscribedDirectories = ImmutableArray.Create(
                    new Directory
                    {
                        Id = directoryOrganisationId,
                        Name = "Doncaster Diabetes Specialist Nursing Service"
                    },
                    new Directory
                    {
                        Id = _GenId,
                        Name = "Doncaster CCG"
                    },
                    new Directory
                    {
                        Id = _GenId,
                        Name = "Another CCG"
                    })
            };
        }

        /// <summary>
        /// Builds a new fixed list of twelve services with ids 1 to 12 on each call; contact
        /// methods resolve ServiceId against it. Two ids carry the same name, so a name does not
        /// identify one service.
        /// </summary>
        private static ExternalEmailContactServicesResponse _GetServices()
        {
            return new ExternalEmailContactServicesResponse
            {
                Services = ImmutableArray.Create(
                    new ExternalEmailContactService { Id = 1, Name = "Cardiology" },
                    new ExternalEmailContactService { Id = 2, Name = "Radiology" },
                    new ExternalEmailContactService { Id = 3, Name = "Dermatology" },
                    new ExternalEmailContactService { Id = 4, Name = "Haematology" },
                    new ExternalEmailContactService { Id = 5, Name = "Community Health Services" },
                    new ExternalEmailContactService { Id = 6, Name = "Palliative care" },
                    new ExternalEmailContactService { Id = 7, Name = "Maternity" },
                    new ExternalEmailContactService { Id = 8, Name = "Hepatology" },
                    new ExternalEmailContactService { Id = 9, Name = "Ophthalmology" },
                    new ExternalEmailContactService { Id = 10, Name = "Physiotherapy" },
                    new ExternalEmailContactService { Id = 11, Name = "Ophthalmology" },
                    new ExternalEmailContactService { Id = 12, Name = "Respiratory" }
                )
            };
        }

        /// <summary>
        /// Builds a new fixed list of ten institutions with ids 1 to 10 on each call; an
        /// InstitutionId outside this range resolves to no institution.
        /// </summary>
        private static ExternalEmailContactInstitutionsResponse _GetInstitutions()
        {
            return new ExternalEmailContactInstitutionsResponse
            {
                Institutions = ImmutableArray.Create(
                    new ExternalEmailContactInstitution { Id = 1, Name = "My local hospital" },
                    new ExternalEmailContactInstitution { Id = 2, Name = "St Bartholomew's Hospital" },
                    new ExternalEmailContactInstitution { Id = 3, Name = "The Royal London Hospital" },
                    new ExternalEmailContactInstitution { Id = 4, Name = "Mile End hospital" },
                    new ExternalEmailContactInstitution { Id = 5, Name = "Whipps Cross Hospital" },
                    new ExternalEmailContactInstitution { Id = 6, Name = "Newham hospital" },
                    new ExternalEmailContactInstitution { Id = 7, Name = "St George's University Hospital" },
                    new ExternalEmailContactInstitution { Id = 8, Name = "Ashgreen Residential Home" },
                    new ExternalEmailContactInstitution { Id = 9, Name = "Forest Dene" },
                    new ExternalEmailContactInstitution { Id = 10, Name = "Queen Elizabeth The Queen Mother Hospital" }
                )
            };
        }
    }
}
