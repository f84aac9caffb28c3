/*
 * Generates stub patient-thread activity and publishes it through the class's observable streams.
 * Users, user groups, notes, state-change notes and label notes are built from shared state
 * (_organisationId, _currentUser, _allUsers, _allUserGroups). Item updates go through
 * _OnNextThreadItem, which writes them into _storePatientTickets before raising
 * _ticksThreadChange. Conversation updates go straight to _ticksConversationChange, and typing
 * signals go to _ticksTyping. The store is read back by _CalculateSummary to find unread items,
 * while _CalculateOrganisationDetails builds the folder list and outcome labels fresh on each
 * call.
 */
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.EmailTemplate;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.Patient;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using static valviRel.Shared.DTO.PatientThreadUserGroup;
using static Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote;
using static Valvirel.Ticket.PublicDto.PatientThreadItemTransportPush;
using static Valvirel.Ticket.PublicDto.PatientThreadTicketFolder;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        /// <summary>
        /// Returns the subscription, so disposing it before the sequence finishes stops the typing
        /// signal from being sent. The sender is chosen once, when this method is called, not when
        /// the signal fires.
        /// </summary>
        private IDisposable _SendTypingThenMessage()
        {
            var updateRatio = .2;
            var rand = new Random();
            var tickets = _GetAllTicketModels().Where(t => t.Tickets.All(x => x.Items != null)).ToImmutableArray();
            var sender = _RandomUser(rand, true);

            // Emits false 24 times, one per interval tick of a quarter second, which is about six
            // seconds of not-typing signals, then a single true. Only the true is sent, naming a
            // random user other than the current one as sender.
            return Observable.Concat(

                _IntervalIfEnabled(TimeSpan.FromSeconds(0.25))
                    .Take(24)
                    .Select(_ => false),
                new[] { true }.ToObservable()
            )
                .Subscribe(
                    isTyping =>
                    {
                        // The 24 false values only set the pace. Concat subscribes to the single
                        // true only after Take(24) has completed, so exactly one NoteTypingReceive
                        // is published per call.
                        if (isTyping)
                        {
                            _ticksTyping.SafeOnNext(new NoteTypingReceive { OrganisationId = _organisationId, Sender = sender });
                        }
                    });
        }

        /// <summary>
        /// The Order values interleave the segments as text (1), user tag (2), text (3) and group
        /// tag (4), so the note reads as a greeting, the tagged user, the closing text, then the
        /// group. The tagged group is the second element that InfiniteRotate yields over
        /// _allUserGroups.
        /// </summary>
        private PatientThreadNote _CreatePatientNote(
            PatientThreadPatientDetails patient,
            PatientThreadUser sender,
            PatientThreadUser taggedUser)
        {
            var msgBody = new NoteSegments()
            {
                Texts = ImmutableArray.Create(
                    new NoteTextSegment
                    {
                        Order = 1,
                        Text = "Hey there.\nJust automatically streamed a note for you "
                    },
                    new NoteTextSegment
                    {
                        Order = 3,
                        Text = "!\nI won't remember I've sent this... so see you again on restart."
                    }),
                Tags = ImmutableArray.Create(
                    new NoteTagSegment
                    {
                        Order = 2,
                        UserId = taggedUser.ValviRelId
                    }),
                UserGroupTags = ImmutableArray.Create(
                    new NoteUserGroupTagSegment
                    {
                        Order = 4,
                        UserGroupId = _allUserGroups.InfiniteRotate().Skip(1).First().Id
                    })
            };

            // Hands the assembled segments to the overload that takes NoteSegments, which produces
            // the final note.
            return _CreatePatientNote(patient, sender, msgBody);
        }

        /// <summary>
        /// Interlocked.Increment on the static counter gives each user a distinct id even when
        /// users are created from several threads. If the counter starts at 0, the first user gets
        /// "1" and the second gets "2".
        /// </summary>
        private static PatientThreadUser _CreateUser(string name, string preferredEmail)
        {
            var id = Interlocked.Increment(ref _incrementUserId);
            return new PatientThreadUser()
            {
                ValviRelId = id.ToString(),
                Name = name,
                Email = preferredEmail
            };
        }

        /// <summary>
        /// Finds or adds the ticket model for the external patient id. Patient can be null there,
        /// so PatientValviRelId is null-propagated. UserStates is empty, which means
        /// _CalculateSummary's Any check is false for these notes and they are never counted as
        /// unread.
        /// </summary>
        private PatientThreadItemUpdate _CreateStateChangeNote(
            PatientExternalIdentityDto patientId,
            PatientThreadAssignee assignee,
            PatientThreadContentTicketStateChangeNote.TicketState type,
            TicketSummary summary
        )
        {
            var patientTicketModel = _GetOrAddTicketModelByExternalId(patientId);

            var ticketStateChangeNote = new PatientThreadTicketStateChangeNote()
            {
                Id = _GenId,
                CreatedAt = DateTimeOffset.Now,
                OrganisationId = _organisationId,
                PatientValviRelId = patientTicketModel.Patient?.ValviRelId,
                Message = new PatientThreadContentTicketStateChangeNote()
                {
                    Assignee = assignee,
                    State = type,
                    CreatedByUserId = _currentUser.ValviRelId,
                    IsLatestAssignee = true,
                    UserStates = ImmutableArray<NoteUserState>.Empty,
                    UserGroupStates = ImmutableArray<NoteUserGroupState>.Empty
                }
            };
            // ImmutableHashSet.Create removes duplicates. If the new assignee and the summary's
            // assignee are the same user, that id appears once. A missing assignee adds a null
            // entry, which the set also keeps only once.
            return ticketStateChangeNote.ToUpdate(
                patientTicketModel.Patient,
                _MatchingUsers(
                    ImmutableHashSet.Create(assignee?.UserId, _currentUser.ValviRelId, summary.Assignee?.UserId)
                ),
                _MatchingUserGroups(ImmutableHashSet.Create(assignee?.UserGroupId, summary.Assignee?.UserGroupId)),
                summary
                );
        }

        /// <summary>
        /// Same lookup and user and group resolution as _CreateStateChangeNote, but the message is
        /// a label carrying labelDescription. Because labelDescription defaults to null, LabelText
        /// is null unless a caller passes one.
        /// </summary>
        private PatientThreadItemUpdate _CreateConversationLabelChangeNote(
            PatientExternalIdentityDto patientId,
            PatientThreadAssignee assignee,
            PatientThreadContentTicketStateChangeNote.TicketState type,
            TicketSummary summary,
            string labelDescription = null)
        {
            var patientTicketModel = _GetOrAddTicketModelByExternalId(patientId);

            var labelChangeNote = new PatientThreadLabel()
            {
                Id = _GenId,
                CreatedAt = DateTimeOffset.Now,
                OrganisationId = _organisationId,
                PatientValviRelId = patientTicketModel.Patient?.ValviRelId,
                Message = new PatientThreadContentLabel
                {
                    LabelText = labelDescription,
                    CreatedByUserId = _currentUser.ValviRelId
                }
            };
            return labelChangeNote.ToUpdate(
                patientTicketModel.Patient,
                _MatchingUsers(
                    ImmutableHashSet.Create(assignee?.UserId, _currentUser.ValviRelId, summary.Assignee?.UserId)
                ),
                _MatchingUserGroups(ImmutableHashSet.Create(assignee?.UserGroupId, summary.Assignee?.UserGroupId)),
                summary
            );
        }

        /// <summary>
        /// Id and Name are both set from name, so two groups created with the same name share an
        /// Id. GroupType defaults to Team.
        /// </summary>
        private PatientThreadUserGroup _CreateUserGroup(
            string name,
            UserGroupType type = UserGroupType.Team)
        {
            return new PatientThreadUserGroup()
            {
                Id = name,
                Name = name,
                GroupType = type
            };
        }

        /// <summary>
        /// The store receives the result of _Clone(update), while subscribers are notified with the
        /// original update object.
        /// </summary>
        private void _OnNextThreadItem(
            PatientIdentity patient,
            TicketIdentity ticketIdentity,
            PatientThreadItemUpdate update,
            bool notify = true)
        {
            var transport = _Clone(update);

            _storePatientTickets.UpdateThreadForPatient(
                patient,
                existing =>
                {
                    // Edits are made on the object returned by existing.Clone(), and that object
                    // is returned as the thread's new value.
                    var clone = existing.Clone();
                    // When the ticket already exists, its summary is updated and the item
                    // appended. Items.Value requires that ticket's Items to be set; calling Value
                    // on an empty nullable throws.
                    var ticket = clone.TryGetTicket(ticketIdentity);
                    if (ticket != null)
                    {
                        ticket.TicketSummary.UpdateSummaryWith(transport);
                        ticket.Items = ticket.Items.Value.Add(transport);
                    }
                    else
                    {
                        // A new ticket is built with the transport as its only item and is marked
                        // fully loaded. The cast requires the transport to be a
                        // PatientThreadItemTransportPush; any other type throws
                        // InvalidCastException.
                        clone.AddTicket(
                            new PatientThreadTicketDetails()
                            {
                                Patient = existing.Patient,
                                TicketSummary = ((PatientThreadItemTransportPush)transport).TicketSummary
                                    .UpdateSummaryWith(transport),
                                Items = ImmutableArray.Create<PatientThreadItemTransport>(transport),
                                IsFullyLoaded = true
                            });
                    }

                    return clone;
                }
            );

            // Notification comes after the store update, so a subscriber that reads the store sees
            // the new item. Passing notify false updates the store silently.
            if (notify) _ticksThreadChange.SafeOnNext(update);
        }

        /// <summary>
        /// This overload and the next differ only in which of Message or Event is set; the other is
        /// null. A null IsArchived becomes false.
        /// </summary>
        private void _OnNextConversationUpdate(ExternalEmailMessageItem update, ExternalEmailConversation conversation)
        {
            var conversationUpdate = new ConversationUpdate()
            {
                OrganisationId = _organisationId,
                ConversationId = conversation.EmailConversationId,
                CaseReference = conversation.CaseReference,
                ConversationSubject = conversation.ConversationSubject,
                Message = update,
                PatientThreadPatientId = conversation.PatientThreadPatient,
                ConversationIsArchived = conversation.IsArchived.GetValueOrDefault(),
                Assignee = conversation.Assignee,
                Event = null
            };

            _ticksConversationChange.SafeOnNext(conversationUpdate);
        }

        private void _OnNextConversationUpdate(ConversationEvent update, ExternalEmailConversation conversation)
        {
            var conversationUpdate = new ConversationUpdate()
            {
                OrganisationId = _organisationId,
                ConversationId = conversation.EmailConversationId,
                CaseReference = conversation.CaseReference,
                ConversationSubject = conversation.ConversationSubject,
                Message = null,
                PatientThreadPatientId = conversation.PatientThreadPatient,
                ConversationIsArchived = conversation.IsArchived.GetValueOrDefault(),
                Assignee = conversation.Assignee,
                Event = update
            };

            _ticksConversationChange.SafeOnNext(conversationUpdate);
        }

        /// <summary>
        /// Every ticket in the model must have Items set, because Items.Value throws when it is
        /// empty. Items whose converted form is not a PatientThreadItem are dropped by OfType.
        /// </summary>
        private static ImmutableArray<PatientThreadItem> _GetAllItemsAllTickets(PatientThreadTicketModel ticketModel)
        {
            return ticketModel.Tickets
                .SelectMany(x => x.Items.Value)
                .Select(ti => ti.GetPatientThreadItemFromType())
                .OfType<PatientThreadItem>()
                .FilterNotNullImmutableArray();
        }

        /// <summary>
        /// The folder count depends on the shared lists: 3 common folders, then 5 for each
        /// to-assign group and 1 for each other group, then 9 more, then 4 for each other user. For
        /// example, one to-assign group, two team groups and three other users give 3 + 5 + 2 + 9 +
        /// 12 = 31 folders.
        /// </summary>
        private ImmutableArray<PatientThreadTicketFolder> _GetFolders()
        {
            var commonFolders = ImmutableArray.ToImmutableArray(new[]
            {
                new PatientThreadTicketFolder()
                {
                    ViewType = View.UserInbox,
                    UserId = _currentUser.ValviRelId
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.UserDone,
                    UserId = _currentUser.ValviRelId
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.UserScheduled,
                    UserId = _currentUser.ValviRelId
                }
            });

            // Group folders are keyed by the group's Id, which _CreateUserGroup sets to the group
            // name.
            var userGroupFolders = _allUserGroups.SelectMany(x =>
            {
                // A to-assign group gets five folders (to assign, teams, scheduled, done, scheduled).
                // Every other group gets a single teams folder.
                return x.GroupType == UserGroupType.ToAssign
                    ? new[]
                    {
                        new PatientThreadTicketFolder()
                        {
                            ViewType = View.ToAssign,
                            UserGroupId = x.Id
                        },
                        new PatientThreadTicketFolder()
                        {
                            ViewType = View.UsersTeams,
                            UserGroupId = x.Id
                        },
                        new PatientThreadTicketFolder()
                        {
                            ViewType = View.Scheduled,
                            UserGroupId = x.Id
                        },
                        new PatientThreadTicketFolder()
                        {
                            ViewType = View.Done,
                            UserGroupId = x.Id
                        },
                        new PatientThreadTicketFolder()
                        {
                            ViewType = View.Scheduled,
                            UserGroupId = x.Id
                        },
                    }
                    : new[]
                    {
                        new PatientThreadTicketFolder()
                        {
                            ViewType = View.UsersTeams,
                            UserGroupId = x.Id
                        },
                    };
            }).FilterNotNullImmutableList();

            // Folders without a UserId or UserGroupId are not scoped to a user or group. The three
            // before the last apply to the current user.
            var userFolders = new[]
            {
                // Sent by you
                new PatientThreadTicketFolder()
                {
                    ViewType = View.Sent
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.UserSent
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.Failed
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.Done
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.PracticeInboxAndSent
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.UserScheduled,
                    UserId = _currentUser.ValviRelId
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.UserDone,
                    UserId = _currentUser.ValviRelId
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.UserInbox,
                    UserId = _currentUser.ValviRelId
                },
                new PatientThreadTicketFolder()
                {
                    ViewType = View.PracticeInbox
                },
            };

            // Users whose ValviRelId equals the current user's are skipped, since their folders
            // are already added above. Each remaining user gets four folders keyed by their own
            // id.
            var folders = _allUsers.Where(x => x.ValviRelId != _currentUser.ValviRelId).SelectMany(x =>
            {
                return new[]
                {
                    new PatientThreadTicketFolder()
                    {
                        ViewType = View.UserInbox,
                        UserId = x.ValviRelId
                    },
                    new PatientThreadTicketFolder()
                    {
                        ViewType = View.UserScheduled,
                        UserId = x.ValviRelId
                    },
                    new PatientThreadTicketFolder()
                    {
                        ViewType = View.UserDone,
                        UserId = x.ValviRelId
                    },
                    new PatientThreadTicketFolder()
                    {
                        ViewType = View.UserInbox,
                        UserId = x.ValviRelId
                    },
                };
            });

            // order matters
            return commonFolders.AddRange(userGroupFolders)
                .AddRange(userFolders)
                .AddRange(folders);
        }

        /// <summary>
        /// The approval status is fixed at Approved. Folders and outcome labels are rebuilt on
        /// every call, so changes to _allUsers or _allUserGroups show up the next time this runs.
        /// </summary>
        private PatientThreadSummaryDetails _CalculateOrganisationDetails()
        {
            return new PatientThreadSummaryDetails()
            {
                OrganisationId = _organisationId,
                CurrentUser = _currentUser,
                CurrentOrganisationUserApprovalStatus = OrganisationUserApprovalStatus.Approved,
                ActiveUsers = _allUsers,
                ActiveUserGroups = _allUserGroups.ToImmutableArray(_ToUserGroupWithMembership),
                Folders = _GetFolders(),
                ConversationOutcomeLabels = _GetConversationOutcomeLabels()
            };
        }

        /// <summary>
        /// Membership is decided by _currentUserUserGroups.Contains, so it follows
        /// PatientThreadUserGroup's equality. Both membership flags always take the same value.
        /// </summary>
        private PatientThreadUserGroupUserMembership _ToUserGroupWithMembership(PatientThreadUserGroup userGroup)
        {
            var isMember = _currentUserUserGroups.Contains(userGroup);
            return new PatientThreadUserGroupUserMembership
            {
                Id = userGroup.Id,
                Name = userGroup.Name,
                GroupType = userGroup.GroupType,
                CurrentUserIsMember = isMember,
                UserHasConfirmedMembership = isMember
            };
        }

        // The items pushed so far that the current user has a state for and has not read.
        private PatientThreadInitialUnreadItems _CalculateSummary()
        {
            // Unlike _GetAllItemsAllTickets, a ticket with null Items counts as empty here. A null
            // Note or null UserStates makes the condition false. HasRead != true counts null as
            // unread: a state for the current user with HasRead null is included, HasRead true is
            // excluded, and a state only for another user is excluded.
            var unread = _storePatientTickets.GetAllModels()
                .SelectMany(m => m.Tickets)
                .SelectMany(t => t.Items ?? ImmutableArray<PatientThreadItemTransport>.Empty)
                .OfType<PatientThreadItemTransportPush>()
                .Where(x => x.Note?.Message.UserStates?.Any(s => s.UserId == _currentUser.ValviRelId && s.HasRead != true) == true)
                .ToImmutableArray();
            // No patients are referenced. The full user and group lists are returned whatever the
            // unread items actually mention.
            return new PatientThreadInitialUnreadItems
            {
                UnreadItems = unread,
                ReferencedNotePatients = ImmutableArray<PatientThreadPatientId>.Empty,
                ReferencedNoteUsers = _allUsers,
                ReferencedNoteUserGroups = _allUserGroups
            };
        }

        /// <summary>
        /// Returns ten fixed outcome labels, built as a new array on each call. The first argument
        /// is a lowercase key and the second is the display text.
        /// </summary>
        private ImmutableArray<Label> _GetConversationOutcomeLabels()
        {
            return ImmutableArray.ToImmutableArray(new[]
            {
                new Label("f2f", "Face-To-Face", LabelType.Outcome),
                new Label("video", "Video", LabelType.Outcome),
                new Label("telephone", "Telephone", LabelType.Outcome),
                new Label("homevisit", "Home Visit", LabelType.Outcome),
                new Label("advice", "Advice", LabelType.Outcome),
                new Label("prescription", "Prescription", LabelType.Outcome),
                new Label("referral", "Referral", LabelType.Outcome),
                new Label("signposted", "Signposted", LabelType.Outcome),
                new Label("adminmessage", "Admin Message", LabelType.Outcome),
                new Label("other", "Other", LabelType.Outcome),
            });
        }
    }
}
