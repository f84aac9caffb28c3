/*
 * Serves generated data for external email contacts, email conversations and message templates
 * inside a stub patient thread model. Contact lookups rebuild a fixed set of contacts plus a few
 * randomly named ones, merge them with the email store by email address, write the merged list
 * back, and then filter it by the searchTerm and limit query values. Conversation operations
 * search the conversations of every ticket model in the patient ticket store. They either move a
 * conversation onto a requested patient's thread or record an assignment event, and they report
 * the outcome as conversation updates. Templates are built from fixed text through one helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Web;
using Valvirel.ClinicianMessaging;
using Valvirel.ClinicianMessaging.PublicDto;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using valviRel.Shared.Extensions;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        #region ExternalEmailContacts

        /// <summary>
        /// Takes the filtered organisation contacts from _GetEmailContacts and shuffles them by
        /// sorting on a random key. The national list is always replaced with an empty one. If the
        /// organisation list is null, the result stays null.
        /// </summary>
        private ExternalEmailContactsResponse _GetEmailContactsRandomOrder(ImmutableDictionary<string, string> queryParams)
        {
            var allContacts = _GetEmailContacts(queryParams);
            // A fresh Random is created on each call, so repeated calls return different orders of
            // the same contacts.
            var random = new Random();
            return new ExternalEmailContactsResponse()
            {
                OrganisationContacts = allContacts.OrganisationContacts?.OrderBy(_ => random.Next()).ToImmutableArray(),
                NationalContacts = ImmutableArray<ExternalEmailContact>.Empty
            };
        }

        /// <summary>
        /// Wraps the filtered organisation list in a search response and drops national contacts.
        /// TotalContactCount is counted after filtering and limiting, so five matches with limit=2
        /// report 2, not 5. A null list gives an empty array and a count of 0. AppliedSearchTerm
        /// echoes the raw query value, or null when it is absent.
        /// </summary>
        private GetContactsResponse _GetContactSearchResults(ImmutableDictionary<string, string> queryParams)
        {
            var allContacts = _GetEmailContacts(queryParams);
            return new GetContactsResponse()
            {
                Contacts = allContacts.OrganisationContacts ?? ImmutableArray<ExternalEmailContact>.Empty,
                TotalContactCount = allContacts.OrganisationContacts?.Length ?? 0,
                AppliedSearchTerm = queryParams.GetValueOrDefault("searchTerm")
            };
        }

        /// <summary>
        /// Every call rebuilds the fixture contacts with new Ids, merges them into the email store
        /// and saves the merged list. Only then does it filter what it returns, so searching also
        /// has the side effect of seeding the store.
        /// </summary>
        private ExternalEmailContactsResponse _GetEmailContacts(ImmutableDictionary<string, string> queryParams)
        {
            // Reads searchTerm and limit from the captured query on each call. A contact passes
            // when its DisplayName or Email contains the term, ignoring case. When searchTerm is
            // missing it becomes the empty string, and IndexOf("") returns 0, so every contact
            // with a non-null name or email matches. A contact with both fields null never
            // matches.
            ImmutableArray<ExternalEmailContact> Filter(ImmutableArray<ExternalEmailContact> contacts)
            {
                var queryString = queryParams.GetValueOrDefault("searchTerm", string.Empty);
                var limit = queryParams.GetValueOrDefault("limit", string.Empty).TryParseInt();
                var filteredContacts = contacts.Where(x =>
                    (x.DisplayName != null && x.DisplayName.IndexOf(queryString, StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (x.Email != null && x.Email.IndexOf(queryString, StringComparison.OrdinalIgnoreCase) >= 0));

                // When limit has a value, Take keeps at most that many matches in store order. A
                // limit of zero or a negative number returns no contacts.
                return (limit.HasValue)
                    ? filteredContacts.Take(limit.Value).ToImmutableArray()
                    : filteredContacts.ToImmutableArray();
            }

            // The fixed contacts cover display edge cases. These include empty-string notes, phone
            // and website, a null organisation, no institution or service, a very long name and
            // email, and a null DisplayName with an upper-case email. FirstOrDefault and
            // LastOrDefault give null institutions or services when those lists are empty.
            var organisationContacts = new[]
            {
                new ExternalEmailContact
                {
                    // Ids are regenerated each time this method runs, so the same fixed contact
                    // can carry a different Id from one call to the next.
                    Id = _GetUniqueId(),
                    DisplayName = "Local Directory Contact",
                    Email = "local.directory.doctor@nhs.net",
                    OrganisationName = "My Local Hospital",
                    Institution = _GetInstitutions().Institutions.FirstOrDefault(),
                    Notes = "Notes for the local directory contact",
                    PhoneNumber = "01632 960001",
                    WebsiteUrl = "https://www.contacts.example/"
                },
                new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    DisplayName = "Dr. EmptyString",
                    Email = "empty.string.doctor@nhs.net",
                    OrganisationName = "My Local Hospital",
                    Institution = _GetInstitutions().Institutions.FirstOrDefault(),
                    Notes = "",
                    PhoneNumber = "",
                    WebsiteUrl = ""
                },
                new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    DisplayName = "Locum Doctor",
                    Email = "locum.doctor@nhs.net",
                    PhoneNumber = "07700 900077",
                    OrganisationName = null,
                },
                new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    DisplayName = "AutoReply Contact",
                    Email = "autoreply.doctor@nhs.net",
                    OrganisationName = null,
                    Notes = "Notes for Dr. Autoreply",
                },
                new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    DisplayName = "The Department For Exceedingly Obnoxious And Overly Long Names",
                    Email = "the.department.for.exceedingly.obnoxious.and.overly.long.names@nhs.net",
                    OrganisationName = "Queen Elizabeth The Queen Mother Hospital",
                    Service = _GetServices().Services.FirstOrDefault(),
                    Institution = _GetInstitutions().Institutions.LastOrDefault()
                },
                new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    DisplayName = null,
                    Email = "JUST.AN.EMAIL@NHS.NET",
                    OrganisationName = "Another local hospital",
                    Service = _GetServices().Services.FirstOrDefault(),
                    Institution = _GetInstitutions().Institutions.LastOrDefault()
                }
            }.ToImmutableArray();

            var rand = new Random();
            // Adds three randomly named contacts per call. Because their emails come from two
            // picks out of fifty words, a pair can repeat, within a call or against earlier calls.
            var contactsForPerformanceTesting = _GenerateContactsForPerformanceTesting(rand);
            // Stored contacts come first, then the fixed ones, then the generated ones, and
            // entries sharing an Email are reduced to one. Once the fixed emails are already in
            // the store, each call therefore yields a merged list with at most three more entries
            // than the store held.
            var storedContacts = _storeEmailData.GetAllContacts().Concat(organisationContacts).Concat(contactsForPerformanceTesting).DistinctByFieldSafe(x => x.Email).ToImmutableArray();

            // National contacts are never stored. They are rebuilt on each call and only pass
            // through the same filter.
            var nationalContacts = ImmutableArray.Create(new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    DisplayName = "National Directory Contact",
                    Email = "national.doctor@nhs.net",
                    OrganisationName = "Geographically Close Location"
                },
                new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    DisplayName = "Missing Organisation",
                    Email = "missing.doctor@nhs.net",
                    OrganisationName = null,
                });

            // The unfiltered merged list is saved before filtering, so a narrow search term does
            // not shrink the store.
            _storeEmailData.UpdateContacts(storedContacts);

            return new ExternalEmailContactsResponse()
            {
                OrganisationContacts = Filter(storedContacts),
                NationalContacts = Filter(nationalContacts)
            };
        }

        /// <summary>
        /// x runs 0 to 2, so x % 12 and x % 10 are simply 0, 1 and 2. Indexing therefore needs at
        /// least three services and three institutions, or it throws.
        /// </summary>
        private IEnumerable<ExternalEmailContact> _GenerateContactsForPerformanceTesting(Random random)
        {
            const int numberOfContacts = 3;
            return Enumerable.Range(0, numberOfContacts).Select(x =>
            {
                // The same two words feed both the display name and the email address. Two
                // contacts that draw the same pair end up with the same email and are merged into
                // one.
                var nameParts = _GetRandomWords(random, 2);
                return new ExternalEmailContact
                {
                    Id = _GetUniqueId(),
                    DisplayName = nameParts.ToJoinedWithSpace(),
                    Email = nameParts.ToJoinedString(".") + "@nhs.net",
                    Service = _GetServices().Services[x % 12],
                    Institution = _GetInstitutions().Institutions[x % 10]
                };
            }).ToImmutableArray();
        }

        /// <summary>
        /// The default GUID string format puts eight hexadecimal characters before the first
        /// hyphen. The Id is just those eight characters, which makes it shorter than a full GUID.
        /// </summary>
        private static string _GetUniqueId()
        {
            return new string(Guid.NewGuid().ToString().TakeWhile(c => c != '-').ToArray());
        }

        private static string[] _GetRandomWords(Random random, int numberOfWords)
        {
            var words = new[]
            {
                "phone", "examination", "actor", "strength", "supermarket", "permission", "map", "excitement", "science", "employee",
                "professor", "reputation", "doctor", "teaching", "orange", "gene", "engine", "writer", "description", "population",
                "world", "industry", "nurse", "extent", "system", "police", "promotion", "ward", "leadership", "chapter", "entry",
                "owner", "hospital", "development", "message", "method", "cabinet", "computer", "percentage", "pharmacy", "meaning",
                "river", "drawing", "arrival", "area", "contract", "property", "studio", "management", "activity"
            };

            // Next's upper bound is exclusive, so indices stay within 0 to 49. Words are drawn
            // with replacement and can repeat within one name.
            return Enumerable.Range(0, numberOfWords).Select(x => words[random.Next(0, words.Length)]).ToArray();
        }

        #endregion

        #region ExternalEmailConversations

        /// <summary>
        /// Gathers the conversations of every ticket model into one collection, whether or not the
        /// model has a patient.
        /// </summary>
        private ExternalEmailConversationCollection _GetEmailConversations()
        {
            var emailConversations = _storePatientTickets.GetAllModels().ToImmutableArrayMany(x => x.EmailConversations.Conversations.Value);
            return new ExternalEmailConversationCollection()
            {
                Conversations = emailConversations
            };
        }

        private ExternalEmailConversation _GetEmailConversation(string caseReference)
        {
            // Returns the first conversation whose CaseReference equals the argument with ordinal
            // string equality, or null when none does.
            return _storePatientTickets.GetAllModels().SelectMany(x => x.EmailConversations.Conversations.Value)
                .FirstOrDefault(x => x.CaseReference == caseReference);
        }

        /// <summary>
        /// Looks up the conversation by id and finds a stored patient with the same external ids.
        /// It writes the conversation into the requested patient's thread and removes it from the
        /// thread keyed by a null patient. It then returns one update per message.
        /// </summary>
        private ConversationUpdateCollection _MatchPatientToEmailConversation(string conversationId, PatientMatchingRequest request)
        {
            var conversation = _storePatientTickets.GetAllModels().SelectMany(x => x.EmailConversations.Conversations.Value)
                .FirstOrDefault(x => x.EmailConversationId == conversationId);

            if (conversation == null)
            {
                // An unknown conversation id changes nothing in the store and yields the empty
                // collection.
                return ConversationUpdateCollection.Empty;
            }

            // Ids are compared item by item in order, using PatientExternalIdDtoEqualityComparer.
            // The same ids listed in a different order do not match, and a patient or request
            // without ids never matches.
            var patientThreadTicketModel = _storePatientTickets.GetAllModels().FirstOrDefault(x => x.Patient != null && x.Patient.PatientExternalIdentity.PatientExternalIds != null && request.PatientId.PatientExternalIds != null && x.Patient.PatientExternalIdentity.PatientExternalIds.Value.SequenceEqual(request.PatientId.PatientExternalIds.Value, PatientExternalIdDtoEqualityComparer));
            var matchedPatient = patientThreadTicketModel?.Patient ?? null;
            // The thread key comes from the request, not from the matched model. The conversation
            // is therefore written to that thread even when no stored patient matched and
            // matchedPatient is null.
            var matchedPatientId = PatientIdentityMapper.MapToPatientId(request.PatientId);

            _storePatientTickets.UpdateThreadForPatient(matchedPatientId,
                _UpdatePatientForEmailConversationInTicketModel(conversation.CaseReference, conversation.ConversationSubject, conversation.EmailConversationId, matchedPatient, conversation.Messages.Value, conversation.Events, conversation.Assignee));

            // This second write, keyed by a null patient id, removes the conversation by case
            // reference. It runs after the copy into the patient thread has been stored.
            _storePatientTickets.UpdateThreadForPatient(null, _RemoveConversationFromTicketModel(conversation.CaseReference));

            var updates = new List<ConversationUpdate>();
            // One update is emitted per message, with Event left null. A conversation with no
            // messages returns an empty Updates array, even though the store was still changed.
            foreach (var message in conversation.Messages.Value)
            {
                var update = new ConversationUpdate()
                {
                    OrganisationId = _organisationId,
                    ConversationId = conversation.EmailConversationId,
                    CaseReference = conversation.CaseReference,
                    ConversationSubject = conversation.ConversationSubject,
                    PatientThreadPatientId = matchedPatient,
                    ConversationIsArchived = conversation.IsArchived ?? false,
                    Message = message,
                    Assignee = conversation.Assignee,
                    Event = null
                };
                updates.Add(update);
            }

            return new ConversationUpdateCollection()
            {
                Updates = updates.ToImmutableArray()
            };
        }

        #endregion

        #region Templates

        /// <summary>
        /// Returns five fixed templates with ids 1 to 5: three workspace templates and two global
        /// ones. Template 2 and template 5 carry SNOMED codes.
        /// </summary>
        private GetTemplatesResponse _GetSolvelinTemplates()
        {
            return new GetTemplatesResponse()
            {
                Templates = new[]
                {
                    _CreateTemplate("1", "New Referral",
                        "Please find attached a referral for the above patient for your attention", TemplateType.WorkspaceTemplate),
                    _CreateTemplate("2", "Referral to CPCS",
                        "I have attached a CPCS referral for a same-day appointment. Please arrange this with the patient, contact number: %PATIENT_PHONE_NUMBER%",
                        TemplateType.WorkspaceTemplate,
                        new[] {new SnomedCodeFull{ ConceptId = "1362511000000107"} }),
                    _CreateTemplate("3", "Sharing RESPECT Form", "Please find attached the above patient's RESPECT form", TemplateType.WorkspaceTemplate),
                    _CreateTemplate("4", "Local hospital referrals", "Please find attached the above patient's referral form", TemplateType.GlobalTemplate),
                    _CreateTemplate("5", "District nurse nudge",
                        "Please see the attached form, could you let me know if this medication is still appropriate for the above patient?",
                        TemplateType.GlobalTemplate,
                        new[]
                        {
                            new SnomedCodeFull { ConceptId = "325921000000107", DescriptionId = "Description1", Term = "Term1" },
                            new SnomedCodeFull { ConceptId = "928451000000107", DescriptionId = "Description2", Term = "Term2" }
                        })
                }
            };
        }

        private Template _GetSolvelinTemplateByUseCase(string useCase)
        {
            // Enum.TryParse also accepts numeric strings. For example, "99" parses without error
            // and then reaches the default branch, which throws ArgumentOutOfRangeException. Text
            // that names no member throws the plain Exception here instead.
            if (!Enum.TryParse<UseCase>(useCase, out var dtoUseCase))
            {
                throw new Exception($"Bad request, unexpected use case: {useCase}");
            }

            switch (dtoUseCase)
            {
                case UseCase.Referral:
                    // Referral and CpcsReferral repeat the id, title and text of templates 1 and 2
                    // from _GetSolvelinTemplates, so changes to those texts must be made in both
                    // places. Ids 6 and 7 exist only in this method.
                    return _CreateTemplate("1", "New Referral",
                        "Please find attached a referral for the above patient for your attention", TemplateType.WorkspaceTemplate);
                case UseCase.PatientRecordSummary:
                    return _CreateTemplate("6", "Patient record summary", "Please find attached the record summary for the above patient.", TemplateType.WorkspaceTemplate);
                case UseCase.CpcsReferral:
                    return _CreateTemplate("2", "Referral to CPCS",
                        "I have attached a CPCS referral for a same-day appointment. Please arrange this with the patient, contact number: %PATIENT_PHONE_NUMBER%",
                        TemplateType.WorkspaceTemplate,
                        new[] { new SnomedCodeFull { ConceptId = "1362511000000107" } });
                case UseCase.Test:
                    return _CreateTemplate("7", "Test template", "This is a test message.", TemplateType.WorkspaceTemplate);
                default:
                    throw new ArgumentOutOfRangeException(nameof(dtoUseCase), dtoUseCase, null);
            }
        }

        /// <summary>
        /// A null snomedCodes becomes an empty array, so SnomedCodes is never left as a default
        /// ImmutableArray.
        /// </summary>
        private Template _CreateTemplate(string id, string title, string content, TemplateType type, IEnumerable<SnomedCodeFull> snomedCodes = null)
        {
            return new Template
            {
                Id = id,
                Title = title,
                Content = content,
                TemplateType = type,
                SnomedCodes = snomedCodes != null ? snomedCodes.ToImmutableArray() : ImmutableArray<SnomedCodeFull>.Empty
            };
        }


        #endregion Templates

        private static bool PatientExternalIdDtoEqualityComparer(PatientExternalIdDto arg1, PatientExternalIdDto arg2)
        {
            // Two ids are equal only when both Type and Value compare equal with ==.
            return arg1.Type == arg2.Type && arg1.Value == arg2.Value;
        }

        /// <summary>
        /// Finds the conversation by id and records an Assigned event for the chosen user. It
        /// rewrites the conversation in the thread of its current patient and returns a single
        /// update carrying the event.
        /// </summary>
        private ConversationUpdateCollection _AssignConversationToUser(string conversationId, AssignConversationRequest request)
        {
            var conversation = _storePatientTickets.GetAllModels().SelectMany(x => x.EmailConversations.Conversations.Value)
                .FirstOrDefault(x => x.EmailConversationId == conversationId);

            if (conversation == null)
            {
                // An unknown conversation id changes nothing in the store and yields the empty
                // collection.
                return ConversationUpdateCollection.Empty;
            }

            // The incoming id is shifted down by one, so "3" becomes 2. When TryParseInt gives no
            // value, the fallback 1 becomes 0.
            var newAssigneeUserId = (request.NewAssigneeUserId.TryParseInt() ?? 1) - 1;
            var assignee = _CreateUserAssignee(newAssigneeUserId);

            // The event records the current user and the local time of the call, and it starts
            // with no notifications.
            var conversationEvent = new ConversationEvent
            {
                Type = EventType.Assigned,
                Id = _GenId,
                Assignee = assignee,
                RaisedAt = DateTimeOffset.Now,
                RaisedByUser = _currentUser,
                Notes = request.Notes,
                EventNotifications = ImmutableArray<EventNotification>.Empty
            };


            // The thread key comes from the conversation's current patient, so assignment leaves
            // the conversation on the same thread. The event is appended to the existing events,
            // and the new assignee replaces the old one.
            var matchedPatientId = PatientIdentityMapper.MapToPatientId(conversation.PatientThreadPatient?.PatientExternalIdentity);
            _storePatientTickets.UpdateThreadForPatient(matchedPatientId,
                _UpdatePatientForEmailConversationInTicketModel(conversation.CaseReference, conversation.ConversationSubject, conversation.EmailConversationId, conversation.PatientThreadPatient, conversation.Messages.Value, conversation.Events.Add(conversationEvent), assignee));
            
            // Message is null because this update reports only the assignment event and the new
            // assignee.
            var update = new ConversationUpdate()
            {
                OrganisationId = _organisationId,
                ConversationId = conversation.EmailConversationId,
                CaseReference = conversation.CaseReference,
                ConversationSubject = conversation.ConversationSubject,
                PatientThreadPatientId = conversation.PatientThreadPatient,
                ConversationIsArchived = conversation.IsArchived ?? false,
                Message = null,
                Assignee = assignee,
                Event = conversationEvent
            };

            return new ConversationUpdateCollection()
            {
                Updates = ImmutableArray.Create(update)
            };
        }
    }
}
