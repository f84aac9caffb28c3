/*
 * Converts folder descriptions, transport items, email-contact responses and machine-status pushes
 * into the patient thread service's own entities. Most mappers log and return null when they
 * cannot map an input, so callers must be ready for null. The connection-message and status
 * mappers throw ArgumentOutOfRangeException instead. Static mappers depend only on their
 * arguments, while instance ones read shared state from _dataModel, _trackers, _systemCalls and
 * _uriOpenerService. _OnPushUserStatusChange is the one method here with side effects: it filters
 * pushes by organisation, updates the summary model, then may broadcast the current status or drop
 * a user from active threads.
 */
using Valvirel.Api.PublicDto;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.MedicalRecord.PublicDto;
using Valvirel.Ticket.PublicDto;
using Valvirel.Ticket.PublicDto.Requests;
using Valvirel.Ticket.PublicDto.Responses;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Chain;
using valviRel.Shared.Chain.SignalR.Client;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.Extensions;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Observables;
using valviRel.Shared.Patient;
using Serilog;
using FuzzySharp;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Web;
using valviRel.Shared;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;
using PatientThreadItem = valviRel.ServiceLayer.Entities.PatientThreadItem;
using PatientThreadFolder = valviRel.ServiceLayer.Entities.PatientThreadFolder;
using ConnectionType = valviRel.Domain.ConnectionType;
using PatientThreadContentType = Valvirel.Ticket.PublicDto.PatientThreadContentType;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        // Folder mapping to entities
        private PatientThreadFolder _MapFolder(
            PatientThreadTicketFolder dto,
            PatientThreadUser currentUser,
            ImmutableDictionary<string, PatientThreadUserGroupMembership> userGroupMembershipById,
            ImmutableDictionary<string, PatientThreadUser> usersById)
        {
            // One folder is built per view type, and every failure path returns null. The
            // membership dictionary serves both for lookup by group id and for scanning all groups
            // the current user can see.
            switch (dto.ViewType)
            {
                case PatientThreadTicketFolder.View.OpenTickets:
                case PatientThreadTicketFolder.View.Mentions:
                {
                    // Open tickets and mentions share one block and differ only in which factory
                    // is called at the end.
                    var isOpenTicketFolder = dto.ViewType == PatientThreadTicketFolder.View.OpenTickets;
                    // A set UserId takes priority, so a dto carrying both a UserId and a
                    // UserGroupId becomes a user folder and the group id is ignored.
                    if (dto.UserId != null)
                    {
                        // Per-user open and mention folders can only be built for the signed-in
                        // user. A colleague's id is logged and rejected, not mapped to a colleague
                        // folder.
                        if (dto.UserId != currentUser.Id)
                        {
                            Log.Error("Patient Thread: Attempt to create OpenTicket user Folder for another User: {userId}", dto.UserId);
                            return null;
                        }

                        // For example, view Mentions with UserId equal to currentUser.Id gives
                        // TicketCurrentUserMentions(currentUser).
                        return isOpenTicketFolder ? PatientThreadFolder.TicketCurrentUserOpen(currentUser) : PatientThreadFolder.TicketCurrentUserMentions(currentUser);
                    }

                    // This is reached only when UserId is null, so a group folder needs
                    // UserGroupId and no UserId.
                    if (dto.UserGroupId != null)
                    {
                        // Group folders exist only for open tickets. A Mentions view with a group
                        // id ends here with null.
                        if (!isOpenTicketFolder)
                        {
                            // this is support for what should be an unused folder type, so we can log error and fail
                            Log.Error("Patient Thread: UserGroup Mentions folder unsupported. UserGroup id: {id}", dto.UserGroupId);
                            return null;
                        }

                        // The group must be among the memberships passed in. An id outside that
                        // set, such as a group removed since the folders were fetched, yields
                        // null.
                        var userGroupMembership = userGroupMembershipById.TryGet(dto.UserGroupId);
                        if (userGroupMembership == null)
                        {
                            Log.Error("Patient Thread: Could not find UserGroup for OpenTicket folder. UserGroup id: {id}", dto.UserGroupId);
                            return null;
                        }

                        // UserIsMember is passed through so the folder records whether the current
                        // user belongs to the group.
                        return PatientThreadFolder.TicketUserGroupOpen(
                            userGroupMembership.UserGroup,
                            userGroupMembership.UserIsMember);
                    }

                    // Reached when the dto names neither a user nor a group.
                    Log.Error("Patient Thread: OpenTicket Folder Type unset UserId and UserGroupId");
                    return null;
                }

                // Aggregate folders such as this and the next few take nothing from the dto
                // besides the view type.
                case PatientThreadTicketFolder.View.PracticeInbox:
                    return PatientThreadFolder.AggregatePracticeInbox();

                case PatientThreadTicketFolder.View.Sent:
                    return PatientThreadFolder.AggregateSent();

                case PatientThreadTicketFolder.View.Scheduled:
                    return PatientThreadFolder.AggregateScheduled();

                case PatientThreadTicketFolder.View.Failed:
                    return PatientThreadFolder.ForFailed();

                case PatientThreadTicketFolder.View.PatientSingleResponse:
                    return PatientThreadFolder.ForPatientSingleResponse();

                case PatientThreadTicketFolder.View.Done:
                    return PatientThreadFolder.AggregateDone();

                case PatientThreadTicketFolder.View.UserInbox:
                {
                    // The current user gets their own inbox folder. Any other id must resolve in
                    // usersById to a colleague, or the folder is dropped.
                    if (dto.UserId != currentUser.Id)
                    {
                        var user = usersById.TryGet(dto.UserId);
                        if (user == null)
                        {
                            Log.Error("Patient Thread: Could not find User for UserInbox folder: {userId}", dto.UserId);
                            return null;
                        }

                        return PatientThreadFolder.ColleagueAggregateInbox(user);
                    }

                    return PatientThreadFolder.TicketAggregateUserInbox(currentUser);
                }

                case PatientThreadTicketFolder.View.UsersTeams:
                    // Collects ids of groups where UserIsMember is true. With no memberships the
                    // array is empty, but a folder is still returned.
                    return PatientThreadFolder.TicketAggregateMyTeams(userGroupMembershipById.Values.Where(x => x.UserIsMember).Select(x => x.UserGroup.Id).ToImmutableArray());

                case PatientThreadTicketFolder.View.OtherTeams:
                    // The complement of the previous case: ids of visible groups the user is not a
                    // member of. Together the two cases split the membership set.
                    return PatientThreadFolder.TicketAggregateOtherTeams(userGroupMembershipById.Values.WhereNot(x => x.UserIsMember).Select(x => x.UserGroup.Id).ToImmutableArray());

                case PatientThreadTicketFolder.View.ToAssign:
                {
                    // The group comes from scanning memberships for the ToAssign group type, not
                    // from the dto. If more than one membership has that type, the first one the
                    // dictionary enumerates is used.
                    var assignUserGroupMembership = userGroupMembershipById.Values.FirstOrDefault(x => x.UserGroup.GroupType == PatientThreadUserGroup.UserGroupType.ToAssign);
                    if (assignUserGroupMembership == null)
                    {
                        Log.Error("Patient Thread: Could not find UserGroup for ToAssign folder");
                        return null;
                    }

                    return PatientThreadFolder.ForToAssign(
                        assignUserGroupMembership.UserGroup,
                        assignUserGroupMembership.UserIsMember,
                        assignUserGroupMembership.UserHasConfirmedMembership);
                }

                // Uses the same ToAssign group lookup as the case above and differs only in the
                // factory, so a missing ToAssign group makes every triage folder fail together.
                case PatientThreadTicketFolder.View.ToAssignTriageAdmin:
                {
                    var assignAdminUserGroupMembership = userGroupMembershipById.Values.FirstOrDefault(x => x.UserGroup.GroupType == PatientThreadUserGroup.UserGroupType.ToAssign);
                    if (assignAdminUserGroupMembership == null)
                    {
                        Log.Error("Patient Thread: Could not find UserGroup for ToAssign folder");
                        return null;
                    }

                    return PatientThreadFolder.ForToAssignAdmin(
                        assignAdminUserGroupMembership.UserGroup,
                        assignAdminUserGroupMembership.UserIsMember,
                        assignAdminUserGroupMembership.UserHasConfirmedMembership);
                }


                // Also resolved through the ToAssign group type, as are the self-referral and
                // appointment-request views that follow.
                case PatientThreadTicketFolder.View.ToAssignTriageMedical:
                {
                    var assignMedicalUserGroupMembership = userGroupMembershipById.Values.FirstOrDefault(x => x.UserGroup.GroupType == PatientThreadUserGroup.UserGroupType.ToAssign);
                    if (assignMedicalUserGroupMembership == null)
                    {
                        Log.Error("Patient Thread: Could not find UserGroup for ToAssign folder");
                        return null;
                    }

                    return PatientThreadFolder.ForToAssignMedical(
                        assignMedicalUserGroupMembership.UserGroup,
                        assignMedicalUserGroupMembership.UserIsMember,
                        assignMedicalUserGroupMembership.UserHasConfirmedMembership);
                }


                case PatientThreadTicketFolder.View.ToAssignTriageSelfReferral:
                {
                    var assignMedicalUserGroupMembership = userGroupMembershipById.Values.FirstOrDefault(x => x.UserGroup.GroupType == PatientThreadUserGroup.UserGroupType.ToAssign);
                    if (assignMedicalUserGroupMembership == null)
                    {
                        Log.Error("Patient Thread: Could not find UserGroup for ToAssign folder");
                        return null;
                    }

                    return PatientThreadFolder.ForToAssignSelfReferral(
                        assignMedicalUserGroupMembership.UserGroup,
                        assignMedicalUserGroupMembership.UserIsMember,
                        assignMedicalUserGroupMembership.UserHasConfirmedMembership);
                }


                // Appointment requests share the ToAssign group lookup, including its log message
                // on failure.
                case PatientThreadTicketFolder.View.PatientAppointmentRequest:
                {
                    var assignMedicalUserGroupMembership = userGroupMembershipById.Values.FirstOrDefault(x => x.UserGroup.GroupType == PatientThreadUserGroup.UserGroupType.ToAssign);
                    if (assignMedicalUserGroupMembership == null)
                    {
                        Log.Error("Patient Thread: Could not find UserGroup for ToAssign folder");
                        return null;
                    }

                    return PatientThreadFolder.ForAppointmentRequest(
                        assignMedicalUserGroupMembership.UserGroup,
                        assignMedicalUserGroupMembership.UserIsMember,
                        assignMedicalUserGroupMembership.UserHasConfirmedMembership);
                }

                case PatientThreadTicketFolder.View.PatientTriage:
                    return PatientThreadFolder.AggregatePatientTriage();

                // UserDone, UserSent and UserScheduled follow the same rule as UserInbox: the
                // current user gets the ForCurrentUser folder and a colleague needs a usersById
                // entry.
                case PatientThreadTicketFolder.View.UserDone:
                {
                    if (dto.UserId != currentUser.Id)
                    {
                        var user = usersById.TryGet(dto.UserId);
                        if (user == null)
                        {
                            Log.Error("Patient Thread: Could not find User for UserDone folder: {userId}", dto.UserId);
                            return null;
                        }

                        return PatientThreadFolder.ForColleagueDone(user);
                    }

                    return PatientThreadFolder.ForCurrentUserDone(currentUser);
                }

                case PatientThreadTicketFolder.View.UserSent:
                {
                    if (dto.UserId != currentUser.Id)
                    {
                        var user = usersById.TryGet(dto.UserId);
                        if (user == null)
                        {
                            Log.Error("Patient Thread: Could not find User for UserSent folder: {userId}", dto.UserId);
                            return null;
                        }

                        return PatientThreadFolder.ForColleagueSent(user);
                    }

                    return PatientThreadFolder.ForCurrentUserSent(currentUser);
                }

                case PatientThreadTicketFolder.View.UserScheduled:
                {
                    if (dto.UserId != currentUser.Id)
                    {
                        var user = usersById.TryGet(dto.UserId);
                        if (user == null)
                        {
                            Log.Error("Patient Thread: Could not find User for UserScheduled folder: {userId}", dto.UserId);
                            return null;
                        }

                        return PatientThreadFolder.ForColleagueScheduled(user);
                    }

                    return PatientThreadFolder.ForCurrentUserScheduled(currentUser);
                }

                // Unlike the open-ticket group branch, the dto's UserGroupId is used directly,
                // without first checking whether it is set.
                case PatientThreadTicketFolder.View.PracticeGroupTeams:
                {
                        var userGroupMembership = userGroupMembershipById.TryGet(dto.UserGroupId);
                        if (userGroupMembership == null)
                        {
                            Log.Error("Patient Thread: Could not find UserGroup for Practice Group folder. UserGroup id: {id}", dto.UserGroupId);
                            return null;
                        }

                       return PatientThreadFolder.TicketPracticeGroupTeam(
                           userGroupMembership.UserGroup,
                           userGroupMembership.UserIsMember);
                }

                // Returns null without logging, so callers see the same result as a failed
                // mapping.
                // Unset and any new view value are logged and dropped rather than throwing, so one
                // unknown folder does not stop the rest from loading.
                case PatientThreadTicketFolder.View.None:
                default:
                    Log.Error("Patient Thread: Unexpected Folder Type: {folderType}", dto.ViewType);
                    return null;
            }
        }

        /// <summary>
        /// Copies the four machine fields from the push into the service layer's context type,
        /// leaving the status and user out.
        /// </summary>
        static MachineContext _MapMachineContext(MachineConnectedStatus status) => new MachineContext(status.MachineIdentifier, status.ComputerName, status.ComputerLocation, status.TelephoneExtension);

        /// <summary>
        /// Builds the text for a connection state. For example, Closed gives "No connection to "
        /// followed by the system type's description.
        /// </summary>
        static string _MapConnectionTypeMessage(ConnectionType type, PrincipalSystemType systemType)
        {
            switch (type)
            {
                case ConnectionType.ConnectionStatus:
                    return $"Connecting to {systemType.GetDescription()}";

                // OpenWarning shares the text of Open, so the warning is not shown in this
                // message.
                case ConnectionType.Open:
                case ConnectionType.OpenWarning:
                    return $"Connected to {systemType.GetDescription()}";

                case ConnectionType.NoLogin:
                    return $"Waiting for {systemType.GetDescription()} login";

                case ConnectionType.Closed:
                    return $"No connection to {systemType.GetDescription()}";
            }

            // Every connection type not listed above lands here and throws, so adding a new type
            // to ConnectionType needs a new case.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Derives the status to announce from the latest value of the activity tracker: true gives
        /// StatusUpdateActive, false gives StatusUpdateIdle.
        /// </summary>
        ConnectedStatus.StatusType _MapCurrentActiveStatus() => _trackers.UserIsActive.LatestValue ? ConnectedStatus.StatusType.StatusUpdateActive : ConnectedStatus.StatusType.StatusUpdateIdle;

        /// <summary>
        /// Combines the ticket summary with the mapped content of one transport item. Returns null
        /// if the summary, its identity or the content cannot be mapped.
        /// </summary>
        PatientThreadTicketItem _MapTransportItem(TicketSummary summary, PatientThreadItemTransport transport, PatientThreadEntityMap entityMap)
        {
            // Only a missing summary is logged here. Identity and content failures return null
            // quietly, and the content mapper logs its own unknown types.
            if (summary == null)
            {
                Log.Error("Patient Thread: Ticket Summary on transport item not set");
                return null;
            }

            var ticketIdentity = summary.Identity.MapTicketIdentity();
            if (ticketIdentity == null)
                return null;

            // The assignee is not null-checked, so an item can be built whatever MapTicketAssignee
            // returns.
            var assignee = summary.Assignee.MapTicketAssignee(entityMap);
            // Content mappers that record authorship get the data model's current user, read at
            // the moment of mapping.
            var item = _MapTransportItemType(transport, entityMap, _dataModel.CurrentUser);
            if (item == null)
                return null;

            return new PatientThreadTicketItem(
                ticketIdentity,
                assignee,
                summary.IsDone,
                summary.IsUrgent,
                summary.LastUpdated,
                summary.LatestToken,
                item);
        }

        /// <summary>
        /// Transport.Type picks which single payload property is read. The other payload properties
        /// are not touched, so only the one matching the type needs to be set.
        /// </summary>
        static PatientThreadItem _MapTransportItemType(PatientThreadItemTransport transport, EntityMap entityMap, PatientThreadUser currentUser)
        {
            switch (transport.Type)
            {
                // Note-like kinds (notes, link notes, Florey responses, state changes, triage,
                // appointment requests, labels) take the current user, while Sms, PatientEmail and
                // NhsAppMessage take only the entity map.
                case PatientThreadContentType.Note:
                    return transport.Note.MapNote(entityMap, currentUser);
                case PatientThreadContentType.Sms:
                    return transport.Sms.MapSms(entityMap);
                case PatientThreadContentType.PatientEmail:
                    return transport.PatientEmail.MapPatientEmail(entityMap);
                case PatientThreadContentType.NhsAppMessage:
                    return transport.NhsAppMessage.MapNhsAppMessage(entityMap);
                case PatientThreadContentType.SmsLinkNote:
                    return transport.SmsLinkNote.MapSmsLinkNote(entityMap, currentUser);
                case PatientThreadContentType.PatientEmailLinkNote:
                    return transport.PatientEmailLinkNote.MapEmailLinkNote(entityMap, currentUser);
                case PatientThreadContentType.NhsAppMessageLinkNote:
                    return transport.NhsAppMessageLinkNote.MapNhsAppMessageLinkNote(entityMap, currentUser);
                case PatientThreadContentType.FloreyResponseNote:
                    return transport.FloreyResponseNote.MapFlorey(entityMap, currentUser);
                case PatientThreadContentType.TicketStateChangeNote:
                    return transport.TicketStateChangeNote.MapStateChange(entityMap, currentUser);
                case PatientThreadContentType.PatientThreadTriageRequestNote:
                    return transport.PatientThreadTriageRequestNote.MapPatientTriage(entityMap, currentUser);
                case PatientThreadContentType.PatientThreadPatientAppointmentRequestNote:
                    return transport.PatientThreadPatientAppointmentRequestNote.MapPatientAppointmentRequest(entityMap, currentUser);
                // Generic notes are mapped from their own data alone, without the entity map or
                // the current user.
                case PatientThreadContentType.GenericNote:
                    return transport.GenericNote.MapGenericNote();
                case PatientThreadContentType.ConversationLabel:
                    return transport.ConversationLabel.MapLabel(entityMap, currentUser);
                // Unset and unknown content types are logged and return null, which
                // _MapTransportItem turns into a null ticket item.
                case PatientThreadContentType.Unset:
                default:
                    Log.Error("Patient Thread: Could not map transport type: {type}", transport.Type);
                    return null;
            }
        }

        /// <summary>
        /// Converts push status types to presence values. For example, StatusUpdateIdle gives Idle.
        /// </summary>
        static UserStatusType _MapStatus(MachineConnectedStatus.StatusType type)
        {
            switch (type)
            {
                // A fresh connection counts as Online, the same as an explicit active update.
                case MachineConnectedStatus.StatusType.OnConnected:
                case MachineConnectedStatus.StatusType.StatusUpdateActive:
                    return UserStatusType.Online;

                case MachineConnectedStatus.StatusType.StatusUpdateIdle:
                    return UserStatusType.Idle;

                case MachineConnectedStatus.StatusType.OnDisconnected:
                    return UserStatusType.Offline;

                // None and MachineDetailsUpdate both reach this and throw, so callers must filter
                // out MachineDetailsUpdate before calling.
                case MachineConnectedStatus.StatusType.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// A null organisation maps to null. Otherwise only the name and national code are kept.
        /// </summary>
        static PatientThreadOrganisation _MapOrganisation(OrganisationIdentity orgData) => orgData == null ? null : new PatientThreadOrganisation(orgData.Name, orgData.NationalCode);

        /// <summary>
        /// Wraps an actionable note for display as a notification to the current user, stamped with
        /// the local time when it was mapped.
        /// </summary>
        PatientThreadNotification _MapNotification(
            TicketIdentity ticket,
            IPatientThreadActionableNote note,
            PatientIdentity patientIdentity,
            ImmutableArray<PatientThreadFolder> unreadFolderContexts)
        {
            // Only the current user and the note are required. A null ticket or patient identity
            // is passed through unchanged.
            var currentUser = _dataModel.CurrentUser;
            if (currentUser == null || note == null)
            {
                Log.Error("Invalid Patient Thread Notification - null arg");
                return null;
            }
            // The time comes from _systemCalls.DateTimeOffsetNow rather than DateTimeOffset.Now
            // directly, converted to the local clock.
            return new PatientThreadNotification(
                currentUser,
                _systemCalls.DateTimeOffsetNow.LocalDateTime,
                patientIdentity,
                ticket,
                note,
                unreadFolderContexts);
        }

        /// <summary>
        /// Null in gives null out, so a contact with no service still maps.
        /// </summary>
        static EmailContactService _MapExternalEmailContactService(ExternalEmailContactService service)
        {
            if (service == null)
            {
                return null;
            }

            return new EmailContactService(service.Id, service.Name);
        }

        static EmailContactInstitution _MapExternalEmailContactInstitution(ExternalEmailContactInstitution institution)
        {
            if (institution == null)
            {
                return null;
            }

            return new EmailContactInstitution(institution.Id, institution.Name);
        }

        /// <summary>
        /// Maps a directory contact and tags it with the given source type. The contact itself must
        /// not be null, though its service and institution may be. The eighth argument is always
        /// false.
        /// </summary>
        static EmailContact _MapEmailContact(ExternalEmailContact contact, EmailContactSourceType sourceType)
        {
            return new EmailContact(
                contact.Id,
                contact.Email,
                contact.DisplayName,
                contact.OrganisationName,
                _MapExternalEmailContactService(contact.Service),
                _MapExternalEmailContactInstitution(contact.Institution),
                sourceType,
                false,
                contact.Notes,
                contact.RowVersionBase64,
                contact.OrganisationContactDataRowVersionBase64,
                contact.PhoneNumber,
                contact.WebsiteUrl
                );
        }

        /// <summary>
        /// Copies the three engagement figures from the response unchanged.
        /// </summary>
        static EmailContactMetadata _MapContactMetadata(GetContactMetadataResponse response)
        {
            return new EmailContactMetadata(
                response.NumberOfMessagesSentToContact,
                response.OpenRate,
                response.ResponseRate
            );
        }

        /// <summary>
        /// A missing CanDisplayMetadata counts as false. The remaining figures are passed through
        /// as they arrive, nulls included.
        /// </summary>
        static EmailContactDirectoryMetadata _MapContactDirectoryMetadata(GetContactDirectoryMetadataResponse response)
        {
            return new EmailContactDirectoryMetadata(
                response.CanDisplayMetadata ?? false,
                response.NumberOfMessagesSentToContact,
                response.NumberOfMessagesBadge,
                response.AverageResponseTime,
                response.ResponseTimeBadge,
                response.DaysSinceLastMessage,
                response.ResponseTimeDays,
                response.NumberOfMessagesSentInLastMonth
            );
        }

        /// <summary>
        /// The null-conditional makes missing NDR details give a null received time instead of
        /// throwing. The response itself must not be null.
        /// </summary>
        static EmailContactNdrDetails _MapNdrDetails(GetNdrContactResponse response)
        {
            return new EmailContactNdrDetails(
                response.NdrDetails?.NdrReceivedAt
            );
        }

        /// <summary>
        /// Translates the medical record's no-selection reason into the service layer's enum of the
        /// same name and returns a failed selection.
        /// </summary>
        PatientThreadCurrentSelection _MapCurrentPatientNotSelected(PatientSelection patientSelection)
        {
            // A null selection makes the switch value null, which matches no case and falls to
            // default, ending in FailEmpty.
            switch (patientSelection?.NoneSelectedReason)
            {
                case valviRel.Shared.MedicalRecord.NoneSelectedReason.None:
                    break;
                case valviRel.Shared.MedicalRecord.NoneSelectedReason.NoPatientSelected:
                    return PatientThreadCurrentSelection.Fail(Entities.NoneSelectedReason.NoPatientSelected, null);
                case valviRel.Shared.MedicalRecord.NoneSelectedReason.MultipleALTATECWindows:
                    // This is the only reason that carries an action: a callback that opens the
                    // multiple-windows help page through _uriOpenerService when invoked.
                    return PatientThreadCurrentSelection.Fail(Entities.NoneSelectedReason.MultipleALTATECWindows, () => _uriOpenerService.OpenMultipleALTATECWindowsPage());
                case valviRel.Shared.MedicalRecord.NoneSelectedReason.AltatecNotRunning:
                    return PatientThreadCurrentSelection.Fail(Entities.NoneSelectedReason.AltatecNotRunning, null);
                case valviRel.Shared.MedicalRecord.NoneSelectedReason.AltatecNotResponding:
                    return PatientThreadCurrentSelection.Fail(Entities.NoneSelectedReason.AltatecNotResponding, null);
                default:
                    break;
            }

            // Both NoneSelectedReason.None and unrecognised values end here with FailEmpty.
            return PatientThreadCurrentSelection.FailEmpty;
        }

        /// <summary>
        /// Handles one pushed machine status. Pushes for another organisation are ignored, the
        /// summary model is updated, and then, depending on the status and whose it is, the current
        /// status is broadcast or a user is dropped from active threads.
        /// </summary>
        async Task _OnPushUserStatusChange(MachineConnectedStatus status)
        {
            // Returns quietly when there is no current-org model, or when the push is for a
            // different organisation id.
            var model = _dataModel.GetModelForCurrentOrg(true, nameof(_OnPushUserStatusChange));
            if (model == null || status.OrganisationId != model.OrgId.Id)
                return;

            // Mapped before the branch because both the machine-details path and the user-status
            // path need it.
            var machineConnectedStatus = _MapMachineContext(status);

            // A machine-details update changes only the machine context, needs no user, and must
            // return here, because _MapStatus throws on this status.
            if (status.Status == MachineConnectedStatus.StatusType.MachineDetailsUpdate)
            {
                model.SummaryModel.UpdateMachineContext(machineConnectedStatus);
                return;
            }

            // Every remaining status is tied to a user, so a push without one is logged and
            // dropped before any model change.
            if (status.FromUser == null)
            {
                Log.Error("Patient Thread: Expecting set user for all status other than MachineDetailsUpdate");
                return;
            }

            var user = DtoToServiceLayerExtensions.Map(status.FromUser);

            // The summary model is updated for every user status, including the current user's
            // own, before any broadcast or removal below.
            model.SummaryModel.UpdateUserStatus(_dataModel.CurrentUser, user, _MapStatus(status.Status), machineConnectedStatus);

            // Whether the push came from this user decides the reaction: the same status type is
            // handled one way for the current user and another way for colleagues.
            var statusIsFromCurrentUser = user.EqualsSafe(_dataModel.CurrentUser);

            switch (status.Status)
            {
                // When a colleague connects, the current status is broadcast and the colleague's
                // user DTO is passed along. The current user's own connect triggers nothing
                // further.
                case MachineConnectedStatus.StatusType.OnConnected:
                    if (!statusIsFromCurrentUser)
                        await _BroadcastCurrentStatus(model.OrgId, status.FromUser);
                    break;

                // On the current user's own disconnect the current status is broadcast to the
                // organisation with no target user. A colleague's disconnect removes them from
                // active threads.
                case MachineConnectedStatus.StatusType.OnDisconnected:
                    if (statusIsFromCurrentUser)
                        await _BroadcastCurrentStatus(model.OrgId);
                    else
                        _RemoveUserFromActiveThreads(user);
                    break;

                // A colleague going idle is removed from active threads as on disconnect, while
                // the current user's own idle update changes only the summary model.
                case MachineConnectedStatus.StatusType.StatusUpdateIdle:
                    if (!statusIsFromCurrentUser)
                        _RemoveUserFromActiveThreads(user);
                    break;

                case MachineConnectedStatus.StatusType.None:
                default:
                    throw new ArgumentOutOfRangeException();
                // An active update needs nothing beyond the summary change already made.
                case MachineConnectedStatus.StatusType.StatusUpdateActive:
                case MachineConnectedStatus.StatusType.MachineDetailsUpdate:
                    break;
            }
        }
    }
}
