/*
 * Describes one folder in the patient-thread inbox tree as an immutable value. Static factories
 * fix the folder's view type, identity, display name, owning user, group or patient, and the text
 * shown when it is empty. The private constructor derives the identity and the membership-prompt
 * flag from these. Query methods then branch on the view type to choose section, icon, title,
 * ordering, notification and bulk-clear rules. HasParentOf and HasSubfolder link a flat set of
 * folders into parents, children and subfolders. State never changes in place: the With methods
 * return a new folder, and two of them return the same instance when nothing differs.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The debugger shows DebugDisplay, which is the identity's own debug text followed by ":" and
    /// the entity name.
    /// </summary>
    [DebuggerDisplay("{DebugDisplay}")]
    public class PatientThreadFolder : IEquatable<PatientThreadFolder>
    {
        /// <summary>
        /// This flag records whether the current user belongs to the folder's group. Equality, the
        /// notification and bulk-clear rules, and the placement of group inboxes under MyTeams or
        /// OtherTeams all read it. It is kept private, and IsUserMember exposes it read-only.
        /// </summary>
        private readonly bool _isCurrentUserMemberOfUserGroup;
        public string DebugDisplay => Identity.DebugDisplay + ":" + EntityName;

        /// <summary>
        /// Two folders are equal when their identity (entity id, child ids and view type),
        /// membership flag and entity name match. Watermark, ShowMembershipMessage and the user,
        /// group and patient references are not compared, so folders that differ only in those
        /// count as equal.
        /// </summary>
        public bool Equals(PatientThreadFolder other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Identity.EqualsSafe(other.Identity) && _isCurrentUserMemberOfUserGroup == other._isCurrentUserMemberOfUserGroup && EntityName == other.EntityName;
        }

        /// <summary>
        /// The exact-type check means an instance of a derived type never equals a base
        /// PatientThreadFolder, even when every compared field matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PatientThreadFolder)obj);
        }

        /// <summary>
        /// The hash mixes the same three values that Equals compares, so equal folders get equal
        /// hashes. The 397 multiplier spreads the bits. unchecked lets the multiplication wrap on
        /// overflow instead of throwing, and a null entity name contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Identity.GetHashCodeSafe();
                hashCode = (hashCode * 397) ^ _isCurrentUserMemberOfUserGroup.GetHashCode();
                hashCode = (hashCode * 397) ^ (EntityName?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        /// <summary>
        /// The static object.Equals handles null on either side and otherwise calls the virtual
        /// Equals(object). So two nulls are equal, and null compared with a folder is not.
        /// </summary>
        public static bool operator ==(PatientThreadFolder left, PatientThreadFolder right) => Equals(left, right);

        public static bool operator !=(PatientThreadFolder left, PatientThreadFolder right) => !Equals(left, right);

        /// <summary>
        /// Current-user folders use the user's id as entity id and leave User null. FolderSection,
        /// IsTopLevelFolder, ShouldShowNotification and GetFolderDisplay read that null as "my own"
        /// rather than a colleague's folder.
        /// </summary>
        public static PatientThreadFolder TicketCurrentUserOpen(PatientThreadUser currentUser) => new PatientThreadFolder(currentUser.Id, ImmutableArray<string>.Empty, FolderViewType.UserOpen, currentUser.Name, false, null, null, null, "You’ve cleared your open conversations");
        public static PatientThreadFolder TicketCurrentUserMentions(PatientThreadUser currentUser) => new PatientThreadFolder(currentUser.Id, ImmutableArray<string>.Empty, FolderViewType.UserMentions, currentUser.Name, false, null, null, null, "Nothing here yet! Once you’re mentioned in an open conversation it will appear here.");

        public static PatientThreadFolder TicketAggregateUserInbox(PatientThreadUser user) => new PatientThreadFolder(user.Id, ImmutableArray<string>.Empty, FolderViewType.UserAggregateInbox, user.Name, false, null, null, null, "You’ve cleared your Inbox");

        /// <summary>
        /// The membership value is also passed as the confirmation. For a member,
        /// ShowMembershipMessage is then true &amp;&amp; !true = false; for a non-member it is
        /// false, so these group folders never show the membership prompt.
        /// </summary>
        public static PatientThreadFolder TicketUserGroupOpen(PatientThreadUserGroup userGroup, bool isCurrentUserMember)
        {
            return new PatientThreadFolder(userGroup.Id, ImmutableArray<string>.Empty, FolderViewType.UserGroupInbox, userGroup.Name, isCurrentUserMember, userGroup, null, null,
                "You’ve cleared the group list", isCurrentUserMember);
        }

        /// <summary>
        /// Aggregate team folders carry the ids of the teams they gather as child ids. Those ids
        /// are part of the identity, so two MyTeams folders over different team sets are not equal.
        /// </summary>
        public static PatientThreadFolder TicketAggregateMyTeams(ImmutableArray<string> myTeamsEntityIds) => _CreateAggregateFolder(FolderViewType.MyTeams, myTeamsEntityIds, "Nothing here yet! Any open conversations in any Teams you are in will appear here.");

        public static PatientThreadFolder TicketAggregateOtherTeams(ImmutableArray<string> otherTeamsEntityIds) => _CreateAggregateFolder(FolderViewType.OtherTeams, otherTeamsEntityIds, "Nothing here yet! Any open conversations in any Teams you are not in will appear here.");

        public static PatientThreadFolder AggregatePracticeInbox() => _CreateAggregateFolder(FolderViewType.PracticeInbox, ImmutableArray<string>.Empty, "Nothing here yet! Any open conversations will appear here.");

        public static PatientThreadFolder AggregateSent() => _CreateAggregateFolder(FolderViewType.Sent, ImmutableArray<string>.Empty, "Nothing here yet! When anyone sends a message, it will appear here.");

        public static PatientThreadFolder AggregateScheduled() => _CreateAggregateFolder(FolderViewType.Scheduled, ImmutableArray<string>.Empty, "Nothing here yet! When anyone sends a delayed message, it will appear here.");

        public static PatientThreadFolder AggregateDone() => _CreateAggregateFolder(FolderViewType.Done, ImmutableArray<string>.Empty, "Nothing here yet! When anyone closes a conversation, it will appear here.");

        public static PatientThreadFolder AggregatePatientTriage() => _CreateAggregateFolder(FolderViewType.PatientTriage, ImmutableArray<string>.Empty, "Nothing here yet! When a patient request comes in, it will appear here.");

        /// <summary>
        /// Unlike the open, mentions and inbox folders, the current user's done, sent and scheduled
        /// folders pass true as the membership flag. No group is attached, so both notification
        /// toggles still return false for them.
        /// </summary>
        public static PatientThreadFolder ForCurrentUserDone(PatientThreadUser currentUser) => new PatientThreadFolder(currentUser.Id, ImmutableArray<string>.Empty, FolderViewType.UserDone, currentUser.Name, true, null, null, null, "Nothing here yet! When anyone closes one of your conversations, it will appear here.");

        public static PatientThreadFolder ForCurrentUserSent(PatientThreadUser currentUser) => new PatientThreadFolder(currentUser.Id, ImmutableArray<string>.Empty, FolderViewType.UserSent, currentUser.Name, true, null, null, null, "Nothing here yet! When you send a message, it will appear here.");

        public static PatientThreadFolder ForCurrentUserScheduled(PatientThreadUser currentUser) =>
            new PatientThreadFolder(currentUser.Id, ImmutableArray<string>.Empty, FolderViewType.UserScheduled, currentUser.Name, true, null, null, null,
                "Nothing here yet! When you send a delayed message, it will appear here.");

        public static PatientThreadFolder ForFailed() => _CreateAggregateFolder(FolderViewType.Failed, ImmutableArray<string>.Empty, "Nothing here yet! When anyone sends a message in the Practice which fails to deliver, it will appear here.");

        public static PatientThreadFolder ForPatientSingleResponse() => _CreateAggregateFolder(FolderViewType.PatientSingleResponse, ImmutableArray<string>.Empty, "Nothing here yet! When a Patient responds to an SMS, it will appear here.");

        /// <summary>
        /// The To Assign family uses the group's id as entity id but leaves the entity name null.
        /// Their titles therefore come from fixed strings or the view type's description, not from
        /// EntityName.
        /// </summary>
        public static PatientThreadFolder ForToAssign(PatientThreadUserGroup toAssignGroup, bool isCurrentUserMember, bool userHasConfirmedMembership)
        {
            return new PatientThreadFolder(toAssignGroup.Id, ImmutableArray<string>.Empty, FolderViewType.ToAssign, null, isCurrentUserMember, toAssignGroup, null, null,
                "Nothing here yet! When a patient request comes in, it will appear here.", userHasConfirmedMembership);
        }

        public static PatientThreadFolder ForToAssignAdmin(PatientThreadUserGroup toAssignGroup, bool isCurrentUserMember, bool userHasConfirmedMembership)
        {
            return new PatientThreadFolder(toAssignGroup.Id, ImmutableArray<string>.Empty, FolderViewType.ToAssignTriageAdmin, null, isCurrentUserMember, toAssignGroup, null, null,
                "Nothing here yet! When an admin query comes in, it will appear here.", userHasConfirmedMembership);
        }

        public static PatientThreadFolder ForToAssignMedical(PatientThreadUserGroup toAssignGroup, bool isCurrentUserMember, bool userHasConfirmedMembership)
        {
            return new PatientThreadFolder(toAssignGroup.Id, ImmutableArray<string>.Empty, FolderViewType.ToAssignTriageMedical, null, isCurrentUserMember, toAssignGroup, null, null,
                "Nothing here yet! When a medical request comes in, it will appear here.", userHasConfirmedMembership);
        }

        public static PatientThreadFolder ForToAssignSelfReferral(PatientThreadUserGroup toAssignGroup, bool isCurrentUserMember, bool userHasConfirmedMembership)
        {
            return new PatientThreadFolder(toAssignGroup.Id, ImmutableArray<string>.Empty, FolderViewType.ToAssignTriageSelfReferral, null, isCurrentUserMember, toAssignGroup, null, null,
                "Nothing here yet! When a self referral request comes in, it will appear here.", userHasConfirmedMembership);
        }

        public static PatientThreadFolder ForAppointmentRequest(PatientThreadUserGroup toAssignGroup, bool isCurrentUserMember, bool userHasConfirmedMembership)
        {
            return new PatientThreadFolder(toAssignGroup.Id, ImmutableArray<string>.Empty, FolderViewType.PatientAppointmentRequest, null, isCurrentUserMember, toAssignGroup, null, null,
                "Nothing here yet! When an appointment request comes in, it will appear here.", userHasConfirmedMembership);
        }

        /// <summary>
        /// A patient folder's entity id is the text form of the patient key's local id, so folders
        /// for the same patient share an identity.
        /// </summary>
        public static PatientThreadFolder FromPatient(PatientThreadPatient patient)
        {
            return new PatientThreadFolder(patient.Key.LocalId.ToString(), ImmutableArray<string>.Empty, FolderViewType.Patient, patient.Name, false, null, patient, null, "");
        }

        /// <summary>
        /// Colleague folders set User to the colleague. A non-null User moves them to the
        /// Colleagues section and makes them non-top-level. It also turns off their notifications
        /// and shows the colleague's name or email as the title.
        /// </summary>
        public static PatientThreadFolder ColleagueAggregateInbox(PatientThreadUser user)
        {
            return new PatientThreadFolder(user.Id, ImmutableArray<string>.Empty, FolderViewType.UserAggregateInbox, user.Name, false, null, null, user, "Your colleague has cleared their open conversations");
        }

        /// <summary>
        /// The colleague's name is concatenated into the watermark when the folder is built, so the
        /// text does not follow a later rename.
        /// </summary>
        public static PatientThreadFolder ForColleagueSent(PatientThreadUser user)
        {
            return new PatientThreadFolder(user.Id, ImmutableArray<string>.Empty, FolderViewType.UserSent, user.Name, false, null, null, user,
                "Nothing here yet! When " + user.Name + " sends a message, it will appear here.");
        }

        public static PatientThreadFolder ForColleagueDone(PatientThreadUser user)
        {
            return new PatientThreadFolder(user.Id, ImmutableArray<string>.Empty, FolderViewType.UserDone, user.Name, false, null, null, user,
                "Nothing here yet! When anyone closes one of " + user.Name + "'s conversations, it will appear here.");
        }

        public static PatientThreadFolder ForColleagueScheduled(PatientThreadUser user)
        {
            return new PatientThreadFolder(user.Id, ImmutableArray<string>.Empty, FolderViewType.UserScheduled, user.Name, false, null, null, user,
                "Nothing here yet! When " + user.Name + " sends a delayed message, it will appear here.");
        }

        /// <summary>
        /// Folders with no single owning entity get a synthetic entity id made from the view type
        /// name, for example "FolderNoSingleEntity: Sent" for the practice Sent folder. Folders of
        /// the same aggregate type and child ids therefore share one identity.
        /// </summary>
        private static PatientThreadFolder _CreateAggregateFolder(FolderViewType type, ImmutableArray<string> childEntityIds, string watermark)
        {
            return new PatientThreadFolder(string.Format("FolderNoSingleEntity: {0}", type), childEntityIds, type, null, false, null, null, null, watermark);
        }

        public static PatientThreadFolder TicketPracticeGroupTeam(PatientThreadUserGroup userGroup, bool isCurrentUserMember)
        {
            return new PatientThreadFolder(userGroup.Id, ImmutableArray<string>.Empty, FolderViewType.PracticeGroupTeams, userGroup.Name, isCurrentUserMember, userGroup, null, null,
                "You’ve cleared the group list", isCurrentUserMember);
        }

        /// <summary>
        /// hasConfirmedMembership defaults to false, so only callers that pass it can suppress the
        /// membership prompt for a member.
        /// </summary>
        private PatientThreadFolder(
            string entityId,
            ImmutableArray<string> childEntityIds,
            FolderViewType viewType,
            string entityName,
            bool isCurrentUserMemberOfUserGroup,
            PatientThreadUserGroup userGroup,
            PatientThreadPatient patient,
            PatientThreadUser user, 
            string emptyFolderWatermark,
            bool hasConfirmedMembership = false)
        {
            // EntityId and ChildEntityIds are read back through Identity, so the identity holds
            // the only copy of them.
            Identity = new PatientThreadFolderIdentity(entityId, childEntityIds, viewType);
            EntityName = entityName;
            ViewType = viewType;
            EmptyFolderWatermark = emptyFolderWatermark;
            Patient = patient;
            User = user;
            UserGroup = userGroup;
            // The prompt shows only for a member who has not confirmed. For example, member = true
            // and confirmed = false gives true; member = true and confirmed = true gives false. A
            // non-member never sees it.
            ShowMembershipMessage = isCurrentUserMemberOfUserGroup && !hasConfirmedMembership;
            _isCurrentUserMemberOfUserGroup = isCurrentUserMemberOfUserGroup;
        }

        public PatientThreadFolderIdentity Identity { get; }
        public string EntityId => Identity.EntityId;
        public ImmutableArray<string> ChildEntityIds => Identity.ChildEntityIds;
        public FolderViewType ViewType { get; }
        public string EntityName { get; }
        public string EmptyFolderWatermark { get; }
        public bool ShowMembershipMessage { get; }
        public PatientThreadUserGroup UserGroup { get; }
        public PatientThreadPatient Patient { get; }
        public PatientThreadUser User { get; }

        /// <summary>
        /// Unlike Equals, this ignores the membership flag and the entity name. A folder rebuilt
        /// after a membership change still matches its earlier version here.
        /// </summary>
        public bool EqualsByIdentity(PatientThreadFolder other) => other != null && Identity.EqualsSafe(other.Identity);

        /// <summary>
        /// Enable applies only to group folders that are not filter folders and that the user is
        /// not yet a member of. Disable needs the opposite membership, so at most one of the two is
        /// true for a given folder.
        /// </summary>
        public bool CanEnableNotifications() => UserGroup != null && !_IsFilterFolder() && !_isCurrentUserMemberOfUserGroup;

        public bool CanDisableNotifications() => UserGroup != null && !_IsFilterFolder() && _isCurrentUserMemberOfUserGroup;

        /// <summary>
        /// Only the personal Assigned to me and Mentions folders are hidden when adding notes to
        /// patient threads is not enabled.
        /// </summary>
        public bool CanShowWithoutPatientThreadAddNoteEnabled
        {
            get
            {
                switch (ViewType)
                {
                    case FolderViewType.UserOpen:
                    case FolderViewType.UserMentions:
                        return false;

                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Maps the view type to the sidebar section it is listed under. A null return means a
        /// group type has no section mapping; that case is logged. A view type not handled here
        /// throws.
        /// </summary>
        public PatientThreadFolderViewSection? FolderSection()
        {
            switch (ViewType)
            {
                case FolderViewType.UserOpen:
                case FolderViewType.UserMentions:
                case FolderViewType.UserAggregateInbox:
                    // The same view types land in User for the current user and in Colleagues when
                    // the folder was built for another user.
                    return User == null ? PatientThreadFolderViewSection.User : PatientThreadFolderViewSection.Colleagues;
                case FolderViewType.UserGroupInbox:
                    if (UserGroup != null)
                    {
                        switch (UserGroup.GroupType)
                        {
                            case PatientThreadUserGroup.UserGroupType.Florey:
                                return PatientThreadFolderViewSection.Floreys;

                            case PatientThreadUserGroup.UserGroupType.Team:
                            case PatientThreadUserGroup.UserGroupType.DefaultRoles:
                                return PatientThreadFolderViewSection.Teams;
                            default:
                                Log.Error("User group is not mapped to PatientThreadFolderViewSection: {UserGroupType}, {UserGroupId}", UserGroup.GroupType, UserGroup.Id);
                                return null;
                        }
                    }

                    // Without a group, membership alone decides: a member's inbox is under Teams,
                    // and anyone else's is under OtherTeams.
                    return _isCurrentUserMemberOfUserGroup ? PatientThreadFolderViewSection.Teams : PatientThreadFolderViewSection.OtherTeams;
                case FolderViewType.MyTeams:
                    return PatientThreadFolderViewSection.MyTeams;
                case FolderViewType.OtherTeams:
                    return PatientThreadFolderViewSection.OtherTeams;
                case FolderViewType.ToAssign:
                case FolderViewType.ToAssignTriageAdmin:
                case FolderViewType.ToAssignTriageMedical:
                case FolderViewType.PatientAppointmentRequest:
                case FolderViewType.ToAssignTriageSelfReferral:
                    return PatientThreadFolderViewSection.ToAssign;

                case FolderViewType.PracticeInbox:
                case FolderViewType.PatientTriage:
                case FolderViewType.PatientSingleResponse:
                case FolderViewType.Failed:
                    return PatientThreadFolderViewSection.PracticeInbox;

                case FolderViewType.Done:
                case FolderViewType.UserDone:
                case FolderViewType.Sent:
                case FolderViewType.UserSent:
                case FolderViewType.Scheduled:
                case FolderViewType.UserScheduled:
                    return PatientThreadFolderViewSection.SentScheduledDone;

                case FolderViewType.Patient:
                    return PatientThreadFolderViewSection.Patients;
                // A PracticeGroupTeams folder maps to its section only when its group also has the
                // PracticeGroupTeams group type; any other group type is logged and yields null.
                case FolderViewType.PracticeGroupTeams:
                    if (UserGroup != null)
                    {
                        if (UserGroup.GroupType == PatientThreadUserGroup.UserGroupType.PracticeGroupTeams)
                        {
                            return PatientThreadFolderViewSection.PracticeGroupTeams;
                        }

                        Log.Error("PracticeGroupTeams: User group is not mapped to PatientThreadFolderViewSection: {UserGroupType}, {UserGroupId}", UserGroup.GroupType, UserGroup.Id);
                        return null;
                    }
                    Log.Error("PracticeGroupTeams: group Id Not found for {UserGroupType}", UserGroup.GroupType);
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only aggregate folders expand: the inbox, the team groupings, the practice inbox and To
        /// Assign. These are the parents that HasParentOf links child folders to.
        /// </summary>
        public bool CanExpand
        {
            get
            {
                switch (ViewType)
                {
                    case FolderViewType.UserAggregateInbox:
                    case FolderViewType.MyTeams:
                    case FolderViewType.OtherTeams:
                    case FolderViewType.PracticeInbox:
                    case FolderViewType.ToAssign:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Only the To Assign parent keeps notifications visible while it is expanded.
        /// </summary>
        public bool ShowNotificationsWhenExpanded()
        {
            if (ViewType == FolderViewType.ToAssign)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// To Assign does not add its child folders' unread counts to its own total, which avoids
        /// counting the same items twice.
        /// </summary>
        public bool IgnoreChildrenInUnreadTotal()
        {
            if (ViewType == FolderViewType.ToAssign)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// These view types are the children that HasParentOf places under a parent, together with
        /// PracticeGroupTeams. An aggregate inbox is top level only for the current user; a
        /// colleague's inbox (User set) is not.
        /// </summary>
        public bool IsTopLevelFolder()
        {
            switch (ViewType)
            {
                case FolderViewType.UserOpen:
                case FolderViewType.UserMentions:
                case FolderViewType.UserGroupInbox:
                case FolderViewType.PatientTriage:
                case FolderViewType.PatientSingleResponse:
                case FolderViewType.Failed:
                case FolderViewType.ToAssignTriageAdmin:
                case FolderViewType.ToAssignTriageMedical:
                case FolderViewType.PatientAppointmentRequest:
                case FolderViewType.PracticeGroupTeams:
                case FolderViewType.ToAssignTriageSelfReferral:
                    return false;
                case FolderViewType.UserAggregateInbox:
                    return User == null;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns this same instance when membership is unchanged, so callers can compare
        /// references to detect a change. Otherwise the new folder treats the new membership as
        /// already confirmed, so ShowMembershipMessage becomes false.
        /// </summary>
        public PatientThreadFolder WithChangedMembership(bool isCurrentUserMember)
        {
            if (_isCurrentUserMemberOfUserGroup == isCurrentUserMember)
            {
                return this;
            }

            return new PatientThreadFolder(EntityId, ChildEntityIds, ViewType, EntityName, isCurrentUserMember, UserGroup, Patient, User, EmptyFolderWatermark, isCurrentUserMember);
        }

        /// <summary>
        /// Compares as sets, so order and duplicates are ignored: current ids [a, b] and new ids
        /// [b, a, a] return this same instance. On a real change, the rebuilt folder passes its
        /// membership as the confirmation, so ShowMembershipMessage comes out false.
        /// </summary>
        public PatientThreadFolder WithChangedChildEntityIds(ImmutableArray<string> childEntityIds)
        {
            if (ImmutableHashSet.ToImmutableHashSet(ChildEntityIds).SetEquals(childEntityIds))
            {
                return this;
            }

            return new PatientThreadFolder(EntityId, childEntityIds, ViewType, EntityName, _isCurrentUserMemberOfUserGroup, UserGroup, Patient, User, EmptyFolderWatermark, _isCurrentUserMemberOfUserGroup);
        }

        /// <summary>
        /// Always builds a new instance, even when both values already match, and lets the caller
        /// set membership and confirmation separately. With member = true and confirmed = false,
        /// the membership prompt shows again.
        /// </summary>
        public PatientThreadFolder WithHasConfirmedFolderMembership(bool isCurrentUserMember, bool hasConfirmedFolderMembership)
        {
            return new PatientThreadFolder(EntityId, ChildEntityIds, ViewType, EntityName, isCurrentUserMember, UserGroup, Patient, User, EmptyFolderWatermark, hasConfirmedFolderMembership);
        }

        /// <summary>
        /// Personal open and mentions folders always notify. The current user's inbox notifies, but
        /// a colleague's does not. Group-backed folders notify only when the user is a member, and
        /// every other view type stays silent.
        /// </summary>
        public bool ShouldShowNotification()
        {
            switch (ViewType)
            {
                case FolderViewType.UserOpen:
                case FolderViewType.UserMentions:
                    return true;
                case FolderViewType.UserAggregateInbox:
                    return User == null;
                case FolderViewType.UserGroupInbox:
                case FolderViewType.ToAssign:
                case FolderViewType.PracticeGroupTeams:
                    return _isCurrentUserMemberOfUserGroup;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Failed messages can be cleared in bulk by anyone. A group inbox can be cleared only by
        /// its members.
        /// </summary>
        public bool CanBulkClearTickets()
        {
            switch (ViewType)
            {
                case FolderViewType.Failed:
                    return true;
                case FolderViewType.UserGroupInbox:
                case FolderViewType.PracticeGroupTeams:
                    return _isCurrentUserMemberOfUserGroup;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The filter folders and the practice-wide Done, Sent and Scheduled folders hide their
        /// unread count in the summary; every other view type shows it.
        /// </summary>
        public bool ShowUnreadCountInFolderSummary()
        {
            switch (ViewType)
            {
                case FolderViewType.PatientTriage:
                case FolderViewType.PatientSingleResponse:
                case FolderViewType.Failed:
                case FolderViewType.ToAssignTriageAdmin:
                case FolderViewType.ToAssignTriageMedical:
                case FolderViewType.PatientAppointmentRequest:
                case FolderViewType.Done:
                case FolderViewType.Sent:
                case FolderViewType.Scheduled:
                case FolderViewType.ToAssignTriageSelfReferral:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// hasDuplicate should be true when another colleague folder has the same name. For
        /// example, two colleagues named "Sam" show as "Sam (email)" to tell them apart. A
        /// colleague with a blank name is shown by email whatever hasDuplicate is.
        /// </summary>
        public string GetFolderDisplay(bool hasDuplicate)
        {
            switch (ViewType)
            {
                case FolderViewType.UserOpen:
                    return "Assigned to me";
                case FolderViewType.UserMentions:
                    return "Mentions";
                case FolderViewType.UserAggregateInbox:
                    if (User == null)
                    {
                        return "My Inbox";
                    }

                    if (User.Name.IsNullEmptyOrWhiteSpace())
                    {
                        return User.Email;
                    }

                    if (!hasDuplicate)
                    {
                        return User.Name;
                    }

                    return $"{User.Name} ({User.Email})";
                case FolderViewType.UserGroupInbox:
                case FolderViewType.PracticeGroupTeams:
                    return EntityName;
                case FolderViewType.PracticeInbox:
                    return "All";
                case FolderViewType.PatientSingleResponse:
                    return "Patient responses";
                case FolderViewType.Patient:
                    // A patient folder built without a patient falls back to an empty title
                    // instead of throwing.
                    return Patient?.FolderName ?? "";
                case FolderViewType.ToAssign:
                    return "To Assign";
                case FolderViewType.ToAssignTriageAdmin:
                    return "Admin Query";
                case FolderViewType.ToAssignTriageMedical:
                    return "Medical Request";
                case FolderViewType.ToAssignTriageSelfReferral:
                    return "Self Referral";
                case FolderViewType.PatientAppointmentRequest:
                    return "Appointment Request";
                case FolderViewType.PatientTriage:
                    return "Patient triage";
                default:
                    return ViewType.GetDescription();
            }
        }

        /// <summary>
        /// Links a child folder to its parent by view type. Open and mentions folders belong only
        /// to the aggregate inbox with the same entity id, which for both is the owning user's id.
        /// A group inbox goes under MyTeams for a member and under OtherTeams for anyone else.
        /// </summary>
        public bool HasParentOf(PatientThreadFolder parent)
        {
            switch (ViewType)
            {
                case FolderViewType.UserOpen:
                case FolderViewType.UserMentions:
                    return parent.ViewType == FolderViewType.UserAggregateInbox && parent.EntityId == EntityId;
                case FolderViewType.UserGroupInbox:
                    return parent.ViewType == (_isCurrentUserMemberOfUserGroup ? FolderViewType.MyTeams : FolderViewType.OtherTeams);
                case FolderViewType.PatientTriage:
                case FolderViewType.PatientSingleResponse:
                case FolderViewType.Failed:
                    return parent.ViewType == FolderViewType.PracticeInbox;
                case FolderViewType.ToAssignTriageAdmin:
                case FolderViewType.ToAssignTriageMedical:
                case FolderViewType.PatientAppointmentRequest:
                case FolderViewType.ToAssignTriageSelfReferral:
                    return parent.ViewType == FolderViewType.ToAssign;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Done, Sent and Scheduled folders, practice-wide or per user, are not listed on their
        /// own. They are the types that HasSubfolder attaches under an inbox.
        /// </summary>
        public bool IsFolderVisible()
        {
            switch (ViewType)
            {
                case FolderViewType.Done:
                case FolderViewType.UserDone:
                case FolderViewType.Sent:
                case FolderViewType.UserSent:
                case FolderViewType.Scheduled:
                case FolderViewType.UserScheduled: return false;
            }

            return true;
        }

        /// <summary>
        /// Inbox, team, triage, patient and personal folders sort urgent items first. Failed and
        /// the done, sent and scheduled folders do not, and neither does any view type not listed.
        /// </summary>
        public bool IsOrderedByUrgent()
        {
            switch (ViewType)
            {
                case FolderViewType.UserAggregateInbox:
                case FolderViewType.UserGroupInbox:
                case FolderViewType.MyTeams:
                case FolderViewType.OtherTeams:
                case FolderViewType.PracticeInbox:
                case FolderViewType.PatientTriage:
                case FolderViewType.PatientSingleResponse:
                case FolderViewType.ToAssign:
                case FolderViewType.ToAssignTriageAdmin:
                case FolderViewType.ToAssignTriageMedical:
                case FolderViewType.PatientAppointmentRequest:
                case FolderViewType.Patient:
                case FolderViewType.UserOpen:
                case FolderViewType.UserMentions:
                case FolderViewType.PracticeGroupTeams:
                case FolderViewType.ToAssignTriageSelfReferral:
                    return true;
                case FolderViewType.Failed:
                case FolderViewType.Done:
                case FolderViewType.UserDone:
                case FolderViewType.Sent:
                case FolderViewType.UserSent:
                case FolderViewType.Scheduled:
                case FolderViewType.UserScheduled:
                    return false;
                default:
                    return false;
            }
        }

        public bool IsScheduledType()
        {
            switch (ViewType)
            {
                case FolderViewType.Scheduled:
                case FolderViewType.UserScheduled:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A folder looks muted only when the user could turn its notifications on, meaning they
        /// are not a member, and it sits in the Floreys, Teams or PracticeGroupTeams section.
        /// CanEnableNotifications runs first, so FolderSection is only called for group folders
        /// that are not filter folders.
        /// </summary>
        public bool ShouldLookMuted()
        {
            if (CanEnableNotifications() == false)
            {
                return false;
            }

            var folderSection = FolderSection();
            return folderSection == PatientThreadFolderViewSection.Floreys || folderSection == PatientThreadFolderViewSection.Teams || folderSection == PatientThreadFolderViewSection.PracticeGroupTeams;
        }

        /// <summary>
        /// These are the folders that can have subfolders: both inbox kinds, because HasSubfolder
        /// attaches Done, Sent and Scheduled to them, and the Done, Sent and Scheduled folders
        /// themselves.
        /// </summary>
        public bool ShouldSubfoldersBeDisplayedForFolder()
        {
            switch (ViewType)
            {
                case FolderViewType.UserAggregateInbox:
                case FolderViewType.PracticeInbox:
                case FolderViewType.Done:
                case FolderViewType.UserDone:
                case FolderViewType.Sent:
                case FolderViewType.UserSent:
                case FolderViewType.Scheduled:
                case FolderViewType.UserScheduled:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// An aggregate inbox owns the per-user Done, Sent and Scheduled folders with the same
        /// entity id, for example a colleague's inbox and ForColleagueSent built for that
        /// colleague. The practice inbox owns the practice-wide Done, Sent and Scheduled folders,
        /// whatever their ids.
        /// </summary>
        public bool HasSubfolder(PatientThreadFolder subfolder)
        {
            if (ViewType == FolderViewType.UserAggregateInbox)
            {
                switch (subfolder.ViewType)
                {
                    case FolderViewType.UserDone:
                    case FolderViewType.UserSent:
                    case FolderViewType.UserScheduled:
                        return EntityId == subfolder.EntityId;
                }
            }

            if (ViewType == FolderViewType.PracticeInbox)
            {
                switch (subfolder.ViewType)
                {
                    case FolderViewType.Done:
                    case FolderViewType.Sent:
                    case FolderViewType.Scheduled:
                        return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Builds a label naming the team or owner that a folder belongs to. This differs from
        /// GetFolderDisplay, which gives the short folder title.
        /// </summary>
        public string GetTeamName()
        {
            // Labels a per-user subfolder by owner: the colleague's name or, if that is blank,
            // their email, then " - " and the view type description. Folders with no User use the
            // given default, for example "My Inbox - " followed by the description.
            string SubFolderTeamName(string defaultContext)
            {
                var typeOfFolder = ViewType.GetDescription();
                if (User != null)
                {
                    return (!User.Name.IsNullEmptyOrWhiteSpace() ? User.Name : User.Email) + " - " + typeOfFolder;
                }

                return defaultContext + " - " + typeOfFolder;
            }

            switch (ViewType)
            {
                case FolderViewType.UserOpen:
                case FolderViewType.UserMentions:
                    return "My Inbox";
                case FolderViewType.UserAggregateInbox:
                    // With no User this gives "My Inbox", because User?.Name is then null. With a
                    // User it gives the email when the name is blank, and the name otherwise.
                    return User != null ? User.Name.IsNullEmptyOrWhiteSpace() ? User.Email : User.Name : User?.Name ?? "My Inbox";
                case FolderViewType.UserGroupInbox:
                case FolderViewType.PracticeGroupTeams:
                    return EntityName;
                case FolderViewType.Sent:
                    return "Practice Inbox - Sent";
                case FolderViewType.Done:
                    return "Practice Inbox - Done";
                case FolderViewType.Scheduled:
                    return "Practice Inbox - Scheduled";
                case FolderViewType.UserDone:
                case FolderViewType.UserSent:
                case FolderViewType.UserScheduled:
                    return SubFolderTeamName("My Inbox");
                case FolderViewType.MyTeams:
                case FolderViewType.OtherTeams:
                case FolderViewType.PracticeInbox:
                case FolderViewType.PatientTriage:
                case FolderViewType.PatientSingleResponse:
                case FolderViewType.Failed:
                case FolderViewType.ToAssign:
                case FolderViewType.ToAssignTriageAdmin:
                case FolderViewType.ToAssignTriageMedical:
                case FolderViewType.PatientAppointmentRequest:
                case FolderViewType.ToAssignTriageSelfReferral:
                    return ViewType.GetDescription();
                case FolderViewType.Patient:
                    return Patient?.PatientInfo.FullName ?? "";
                // Any view type not handled above throws, so a new view type must be added here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Filter folders are checked first, so they all share the tag icon whatever their view
        /// type. Folders with no icon of their own return null.
        /// </summary>
        public string GetFolderIcon()
        {
            if (_IsFilterFolder())
            {
                return "Line.Tag";
            }

            switch (ViewType)
            {
                case FolderViewType.UserAggregateInbox:
                    return "Line.Mailbox";
                case FolderViewType.PracticeInbox:
                    return "Line.Messages";
                case FolderViewType.ToAssign:
                    return "Fill.Assign";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The filter folders are exactly the seven view types that HasParentOf places under the
        /// practice inbox or To Assign. Filter folders are excluded from the notification toggles
        /// and get the tag icon.
        /// </summary>
        private bool _IsFilterFolder()
        {
            switch (ViewType)
            {
                case FolderViewType.PatientTriage:
                case FolderViewType.PatientSingleResponse:
                case FolderViewType.Failed:
                case FolderViewType.ToAssignTriageAdmin:
                case FolderViewType.ToAssignTriageMedical:
                case FolderViewType.PatientAppointmentRequest:
                case FolderViewType.ToAssignTriageSelfReferral:
                    return true;
            }

            return false;
        }

        public bool IsUserMember => _isCurrentUserMemberOfUserGroup;
    }
}
