/*
 * Sends ticket updates built from the current patient-thread context, checks a patient's thread
 * and medical record for vaccine-invite evidence, and loads user-group membership options.
 * UpdateTicketProperties turns an EntityUpdateCommand into a PatientTicketCreate and sends it to
 * the ticket service. On success it may record a consultation conversion, flush the result and
 * mark the ticket read. Every membership path ends in GetMembershipOptionsHelper, which removes
 * repeated groups and pushes the options into _dataModel. Both update paths read
 * _dataModel.CurrentPatientThreadContext, so that context must hold the intended ticket and
 * patient before they run.
 */
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Contracts;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FuzzySharp;
using Microsoft.Extensions.Caching.Memory;
using System.Text;
using NoteSegment = valviRel.ServiceLayer.Entities.NoteSegment;
using NoteTextSegment = valviRel.ServiceLayer.Entities.NoteTextSegment;
using NoteTagSegment = valviRel.ServiceLayer.Entities.NoteTagSegment;
using NoteUserGroupTagSegment = valviRel.ServiceLayer.Entities.NoteUserGroupTagSegment;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;

/// <summary>
/// Design
/// For users of this class, there are 3 levels of entity at play here
/// a. Each ticket id (conversation) maps to a special type of old class called Ticket  (no s at the end)
/// b. A group of ticket/conversations: PatientThread, a collection of conversations for a given patient within a scope (currently scope is always by patient, in future could be by group)
/// c. Finally, each message/SMS/email/reply etc is a new style class called TicketItem. It has a .ticket property
/// Don't assume ticket id (a) is a guid, if it is a string representation of a guid. Could also be an email id token or SMS smime token
/// </summary>
namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        /// <summary>
        /// Immutable carrier for one update request, filled once in the constructor and read by
        /// UpdateTicketProperties.
        /// </summary>
        private class EntityUpdateCommand
        {
            public PatientThreadKey PatientThreadKey { get; }

            public PatientIdentity PatientIdentity { get; }
            public WriteToRecord WriteToRecord { get; }

            /// <summary>
            /// Each note segment keeps its position in the note; GenerateNoteSegments copies that
            /// index into Order.
            /// </summary>
            public ImmutableArray<ItemIndex<NoteSegment>> Notes { get; }
            /// <summary>
            /// true for done, false for not done, null for dont change
            /// </summary>
            public bool? NewDoneState { get; }

            /// <summary>
            /// Passed to GetAssigneeForCommand when the request is built.
            /// </summary>
            public TicketAssignee NewAssignee { get; }
            public string AssigneeUserReason { get; }
            public string SearchTokenOpportunistic { get; }
            /// <summary>
            /// A value of 1 selects between the two note-era feature names in
            /// UpdateTicketProperties; any other value gives commandFeatureUsedNew.
            /// </summary>
            public int DataVersion { get; }

            public EntityUpdateCommand(
                PatientThreadKey patientThreadKey,
                PatientIdentity patientIdentity,
                ImmutableArray<ItemIndex<NoteSegment>> notes,
                bool? newDoneState,
                TicketAssignee newAssignee,
                string assigneeUserReason,
                WriteToRecord writeToRecord,
                string searchTokenOpportunistic,
                int dataVersion)
            {
                PatientThreadKey = patientThreadKey;
                Notes = notes;
                NewDoneState = newDoneState;
                NewAssignee = newAssignee;
                AssigneeUserReason = assigneeUserReason;
                WriteToRecord = writeToRecord;
                PatientIdentity = patientIdentity;
                SearchTokenOpportunistic = searchTokenOpportunistic;
                DataVersion = dataVersion;
            }

            /// <summary>
            /// Used for log text; the assignee is printed under the NewUrgentState label, and a
            /// missing patient id prints as empty because of the null-conditional.
            /// </summary>
            public override string ToString() => $"[TId={PatientThreadKey.TicketId}] [PId={PatientThreadKey.PatientId?.ValviRelId}] NewUrgentState={NewAssignee} NewDoneState={NewDoneState}";
        }

        /// <summary>
        /// Returns true if any SMS or patient email in the thread, created at or after datum,
        /// contains _vaccineInviteContentMatch once the body is lowercased. A null thread gives
        /// false.
        /// </summary>
        private static bool CheckForVaccineUploadAccepted(PatientThread patientThread, DateTime datum)
        {
            if (patientThread == null)
            {
                return false;
            }

            return patientThread.AllTicketItems.Any(
                item =>
                {
                    // The check is strict, so an item stamped exactly at datum still counts.
                    if (item.CreatedAt < datum)
                    {
                        return false;
                    }

                    // Other content types never match. Each cast depends on Type agreeing with the
                    // item's runtime class, or it throws InvalidCastException.
                    switch (item.Type)
                    {
                        case (PatientThreadContentType.SMS):
                            // The body is lowercased and the constant is not, so the constant only
                            // matches if it is written in lowercase.
                            return ((PatientThreadSMS)item).Message.MessageBody.ToLower()
                                .Contains(_vaccineInviteContentMatch);

                        case (PatientThreadContentType.PatientEmail):
                            return ((PatientThreadEmail)item).Message.MessageBody.ToLower()
                                .Contains(_vaccineInviteContentMatch);

                        default:
                            return false;
                    }
                });
        }

        /// <summary>
        /// Gives Show only when every gate passes: age 70 to 80, the record loads, it holds no
        /// listed code, no consultation after datum mentions the invite, and the patient is not in
        /// the control group. Any other path, and any exception, gives NoShow.
        /// </summary>
        private BehaviourChangeState CheckForVaccineInviteInRecords(PatientKey patientKey, DateTime datum, bool isControlGroup)
        {
            try
            {
                var behaviourChangeState = BehaviourChangeState.NoShow;
                var patientIdentity = patientKey.PatientIdentity;
                // Blocks on the async call with .Result; a faulted task throws here and the catch
                // below turns it into NoShow.
                var patientDetails = _patientProvider.GetPatientDemographics(patientIdentity).Result;

                var dobForPatient = patientDetails?.DateOfBirth;
                if (dobForPatient == null)
                {
                    return behaviourChangeState;
                }

                // Both bounds are inclusive: a YearComponent of 70 or 80 continues, while 69 or 81
                // returns NoShow.
                var patientAge = DateSpan.Between(dobForPatient.Value, _systemCalls.DateTimeNow);

                if (patientAge.YearComponent < 70 || patientAge.YearComponent > 80)
                {
                    return behaviourChangeState;
                }

                var medicalRecordResult = _patientProvider.GetMedicalRecord(patientIdentity);
                // A failed fetch is logged to product analytics instead of being thrown, and the
                // prompt is not shown.
                if (!medicalRecordResult.Success)
                {
                    _logger.LogProduct(
                        "SSente_UnsuccessfulMedicalRecordFetch",
                        new
                        {
                            patientIdentity,
                            medicalRecordResult
                        },
                        LogProductDestination.ProductAnalytics);
                    return behaviourChangeState;
                }

                // Collects coded terms from immunisations, medications and consultation items into
                // one lazy sequence; WhereNotNull drops entries that carry no coded term.
                var immunisations = medicalRecordResult.Result.Immunisations.Select(x => new CodedTerm(x.Code));
                var medications = medicalRecordResult.Result.Medications.Select(x => new CodedTerm(x.Medication))
                    .Select(x => new CodedTerm(x.Codes));
                var consultationEntries = medicalRecordResult.Result.Consultations
                    .SelectMany(x => x.Items)
                    .Select(x => x.CodedTerm);

                var allCodedTerms = immunisations.Concat(medications).Concat(consultationEntries)
                    .WhereNotNull();

                // A single code matching any entry of _valvirelCommsCodes is enough to suppress
                // the prompt.
                var recordContainsVaccineCode =
                    allCodedTerms.SelectMany(x => x.Codes)
                        .Any(y => _valvirelCommsCodes.Any(y.MatchesIdentity));

                if (recordContainsVaccineCode)
                {
                    return behaviourChangeState;
                }

                // Consultations with no date are ignored, and only those strictly after datum
                // count.
                var containsVaccineInviteMessageInConsult =
                    medicalRecordResult.Result.Consultations.Any(
                        x => x.Date != null && x.Date > datum
                                            && _ContainsVaccineInvite(x.Items));
                if (containsVaccineInviteMessageInConsult)
                {
                    return behaviourChangeState;
                }

                // The control group is checked last, so those patients pass through the same
                // record checks but never reach Show.
                if (isControlGroup)
                {
                    return behaviourChangeState;
                }

                return BehaviourChangeState.Show;
            }
            catch (Exception e)
            {
                LogError("NHS_App_APL_Popup", "Failed to check if a user has had a vaccine", e);
                return BehaviourChangeState.NoShow;
            }

            // A consultation item with null Text counts as no match through the ?? false fallback.
            bool _ContainsVaccineInvite(ImmutableArray<ConsultationItem> allItems)
            {
                return allItems.Any(
                    item => item.Text?.ToLower()
                        .Contains(
                            _vaccineInviteContentMatch)
                            ?? false);
            }
        }

        /// <summary>
        /// Builds the conversation for the record, writes it through the write-to-record
        /// orchestrator under the retry helper, then clears the message-processing orchestrator.
        /// </summary>
        private async Task UpdateTicketWorkflowKey(OrgId orgId, ImmutableArray<EmailMessage> emailsInThread)
        {
            var allConsultationItems = await _clinicalLogic.CreateConversationForRecordAsync(false);
            var patientIdentity = _dataModel.CurrentPatientThreadContext.PatientIdentity;

            // Manage a 'workflow key' - the concatenation of just the email IDs within a ticket. This primarily helps when merging tickets that contain identical message IDs
            var workflowKey = new StringBuilder();
            emailsInThread.Where(x => x.HasWrittenToRecord == false).ForEach(x => { workflowKey.Append(x.ServerId).Append("-"); });

            var newTicketItemIdentity = new PatientTicketIdentity(orgId, patientIdentity, _dataModel.CurrentPatientThreadContext.TicketIdentity);
            // The retry is keyed by an identity built from orgId, the patient and the current
            // ticket, and the same operation name is passed for the write and the retry.
            await TryActionWithExponentialBackOffRetry(newTicketItemIdentity,
                () =>
                {
                    return _writeToRecordOrchestrator.WriteToRecord(patientIdentity, allConsultationItems, "_WriteConversationToRecord");
                },
                "_WriteConversationToRecord");

            // Runs only after the awaited write returns. If that await throws, the clear is
            // skipped and the exception propagates.
            _dataModel._messageProcessingOrchestrator.ClearAll();
        }

        /// <summary>
        /// Returns without doing anything when the data model reports no lite-context ticket,
        /// checked with the same flushToDatabase flag. A failed service call is logged but not
        /// thrown, so callers cannot tell it failed.
        /// </summary>
        private async Task UpdateTicketProperties(EntityUpdateCommand command, OrgId orgId, bool flushToDatabase = true)
        {
            // Short-circuit if there's no ticket open, we've discarded everything.
            if (!_dataModel.DoesLiteContextTicketExist(flushToDatabase)) return;

            // The nested ternary reads as DataVersion == 1 ? (isAddNoteEnabled ? NoteNew : Old) :
            // New. For example, version 1 with the flag off sends commandFeatureUsedOld, and
            // version 2 sends commandFeatureUsedNew whatever the flag.
            var ticketCreate = new PatientTicketCreate
            {
                DataVersion = command.DataVersion,
                FeatureUsed = command.DataVersion == 1 ? isAddNoteEnabled ? commandFeatureUsedNoteNew : commandFeatureUsedOld : commandFeatureUsedNew,
                Today = _systemCalls.DateTimeNow.ToString(Globals.DateTimeFormatString),
                TicketId = _dataModel.CurrentPatientThreadContext.TicketIdentity,
                Notes = GenerateNoteSegments(command.Notes),
                Assignee = GetAssigneeForCommand(command),
                AssigneeUserReason = command.AssigneeUserReason,
                IsDone = command.NewDoneState,
                WriteToRecord = new PatientTicketWriteToRecord()
                {
                    Mode = command.WriteToRecord.Mode.ConvertFrom(),
                    ConsultationId = command.WriteToRecord.ExistingConsultationId
                },
                PatientThreadIdentifier = new PatientThreadIdentifier()
                {
                    PatientId = _dataModel.CurrentPatientThreadContext.PatientKey.PatientIdentity.ToDto(),
                    SearchToken = command.SearchTokenOpportunistic,
                },
                ActivityType = GetActivityTypeForFeatureUse(this.activityType),
                StepName = StepName.SCREEN_STEP_NAME,
                StepData = new Dictionary<string, string>(1)
                {
                    { ActionName.SUBMIT_ACTION_NAME, ActionValue.SEND }
                },
                PatientOrganisationId = command.PatientIdentity?.ValviRelId,
                PatientExternalIds = PatientExternalIdMapper.ToExternalIdDtos(command.PatientIdentity?.ExternalIds)
            };

            // Everything below depends on this result; neither a failure nor an exception is
            // turned into a retry here.
            var ticketResponseResult = await _ticketServiceClient.UpdateTicket(ticketCreate);

            if (!ticketResponseResult.Success)
            {
                // The log records only the count of external ids, not the ids themselves.
                LogError(
                    "NHS_App_Message_Write_Back", new
                    {
                        commandFeatureUsed = ticketCreate.FeatureUsed,
                        patientId = _dataModel.CurrentPatientThreadContext.PatientKey.PatientIdentity,
                        patientOrganisationId = ticketCreate.PatientOrganisationId,
                        patientExternalIdCount = ticketCreate.PatientExternalIds.Count,
                        patientThreadId = _dataModel.CurrentPatientThreadContext.TicketId
                    });
            }

            if (ticketResponseResult.Success)
            {
                // A conversion is recorded only for ConvertToConsultation with an event identity.
                // A success with a null Response passes a null id.
                if (command.WriteToRecord.Mode == WriteToRecordMode.ConvertToConsultation && command.WriteToRecord.ConvertConsultationEventIdentity != null)
                    _dataModel.SetConversionToConsultationForEmailThree(command.WriteToRecord.ConvertConsultationEventIdentity, ticketResponseResult.Response != null ? ticketResponseResult.Response.Id : default(int?)); //we need the db id generated by the server to locate the auto consult
            }

            // With flushToDatabase false the server update still happens, but nothing is flushed
            // locally and the ticket is not marked read.
            if (ticketResponseResult.Success && flushToDatabase)
            {
                await this.FlushToDatabase(new PatientTicketCommandResult(orgId, _dataModel.CurrentPatientThreadContext.TicketIdentity, ticketResponseResult.Response).WrapIntoList());
                // IsRead is set on the local ticket before MarkTicketAsRead is awaited, and only
                // when the ticket has items.
                if (CurrentTicket != null && CurrentTicket.HasItems)
                {
                    CurrentTicket.IsRead = true;
                    await MarkTicketAsRead();
                }
            }
        }

        /// <summary>
        /// Sorts each segment by its runtime type using as casts, so a segment of any other type is
        /// silently dropped. The output lists all text segments, then user tags, then group tags.
        /// For example, input [text@0, tag@1, text@2] becomes text Order 0, text Order 2, tag Order
        /// 1, so the receiver must sort by Order.
        /// </summary>
        private ImmutableArray<Valvirel.Ticket.PublicDto.NoteSegment> GenerateNoteSegments(ImmutableArray<ItemIndex<NoteSegment>> commandNotes)
        {
            var typedNotes = commandNotes.Select(x => new
            {
                x.Index,
                Txt = x.Item as NoteTextSegment,
                Tag = x.Item as NoteTagSegment,
                UserTag = x.Item as NoteUserGroupTagSegment
            });

            var textSegments = typedNotes
                .Where(x => x.Txt != null)
                .Select(x => new Valvirel.Ticket.PublicDto.NoteTextSegment()
                {
                    Order = x.Index,
                    Text = x.Txt.Text
                });

            var tagSegments = typedNotes
                .Where(x => x.Tag != null)
                .Select(x => new Valvirel.Ticket.PublicDto.NoteTagSegment()
                {
                    Order = x.Index,
                    UserId = x.Tag.User.Id
                });

            var userGroupTagSegments = typedNotes
                .Where(x => x.UserTag != null)
                .Select(x => new Valvirel.Ticket.PublicDto.NoteUserGroupTagSegment()
                {
                    Order = x.Index,
                    UserGroupId = x.UserTag.UserGroup.Id
                });

            return textSegments
                .Concat<Valvirel.Ticket.PublicDto.NoteSegment>(tagSegments)
                .Concat<Valvirel.Ticket.PublicDto.NoteSegment>(userGroupTagSegments)
                .ToImmutableArray();
        }

        /// <summary>
        /// Loads the groups for the organisation in the current local context. The
        /// includeRemovedPractice flag goes both to the fetch and to the data-model update.
        /// </summary>
        public async Task<ImmutableArray<PatientThreadUserGroupMembership>> GetMembershipOptions(bool includeRemovedPractice)
        {
            // this call wont change our data model as its stateful. so we still need to do the update ourselves
            var response = await _externalServicesDataStore.FetchMyUserGroupsForCurrentUser(_localContext.CurrentOrganizationContext.OrganizationIdentity.Id, includeRemovedPractice);

            return GetMembershipOptionsHelper(response, includeRemovedPractice);
        }
        /// <summary>
        /// Reading Value throws when the org has no ValviRelId. Removed practices are always
        /// excluded here.
        /// </summary>
        public async Task<ImmutableArray<PatientThreadUserGroupMembership>> GetMembershipOptions(OrgId orgId)
        {
            // The bang operator only silences the nullable warning. An org with no ValviRelId
            // throws when Value is read.
            var response = await _externalServicesDataStore.FetchMyUserGroupsForCurrentUser(orgId.ValviRelId!.Value, false);

            return GetMembershipOptionsHelper(response, false);
        }

        /// <summary>
        /// Posts the confirmation and marks the group confirmed in the data model. It then builds a
        /// single membership record locally instead of fetching again: member, confirmed, with
        /// Organization.Id as the only member. It passes that record through the helper, so the
        /// data model gets that one-entry option list.
        /// </summary>
        public async Task<PatientThreadUserGroupMembership> SetRequestHasBeenConfirmed(PatientThreadUserGroup userGroup)
        {
            PatientThreadUserGroupSetUserHasConfirm request = new PatientThreadUserGroupSetUserHasConfirm()
            {
                UserGroupId = userGroup.Id
            };

            await _externalServicesDataStore.PatientThreadUserGroupHasConfirmed(request);

            _dataModel.UpdateUserGroupMembershipToConfirmed(userGroup.Id);

            // Single throws unless exactly one resulting option's UserGroup equals the passed
            // group under PatientThreadUserGroup's equality.
            return GetMembershipOptionsHelper(new PatientThreadUserGroupUserMembership[] { new PatientThreadUserGroupUserMembership()
            {
                Id = userGroup.Id,
                HiddenToCurrentUser = userGroup.HiddenToCurrentUser,
                IsAutomatedOnly = userGroup.IsAutomatedOnly,
                IsDeleted = userGroup.IsDeleted,
                Members = new[] { Organization.Id },
                Name = userGroup.Name,
                CurrentUserIsMember = true,
                UserHasConfirmedMembership = true
            }}, false).Single(mem => mem.UserGroup == userGroup);

        }

        /// <summary>
        /// Only the success value is transformed; an error result is passed through unchanged.
        /// Users whose Map returns null are dropped.
        /// </summary>
        public async Task<Result<ImmutableArray<PatientThreadUser>, PatientThreadRequestError>> GetPatientThreadUsers()
        {
            var result = await _externalServicesDataStore.FetchPatientThreadUsers(this.Organization.Id);
            return result.Map(
                users => users
                    .Select(user => user.Map())
                    .WhereNotNull()
                    .ToImmutableArray());
        }

        /// <summary>
        /// Private helper to update our local understanding of the UserGroupMembershio Options that we will track in our Data Model
        /// </summary>
        private ImmutableArray<PatientThreadUserGroupMembership> GetMembershipOptionsHelper(PatientThreadUserGroupUserMembership[] response, bool includeRemovedPractice)
        {
            //converting to PatientThreadUserGroup instead of membership so we can have a distinct call
            var membershipOptions = response.SelectToImmutableArray(x => new PatientThreadUserGroupMembership(x.Map(), x.CurrentUserIsMember ?? false, x.UserHasConfirmedMembership ?? false)).Distinct(x => x.UserGroup.Id);
            // Null membership flags count as false, and repeated groups with the same id are
            // removed before the list is stored in the data model and returned.
            _dataModel.UpdateUserGroupMembershipOptions(membershipOptions, includeRemovedPractice);
            return membershipOptions;
        }

        /// <summary>
        /// Fetches all tickets to find the one whose identity matches the successful command. If
        /// none matches, null is what gets passed to the sequence update.
        /// </summary>
        private async Task ReloadTicketIntoSequence(Tuple<PatientTicketIdentity, CommandName> ticketCommandSuccessful)
        {
            var thisThread = (await GetTicketsAsync()).FirstOrDefault(x => x.Identity == ticketCommandSuccessful.Item1);
            await this._messageSequence.UpdatePatientThreadInSequence(thisThread, ticketCommandSuccessful.Item2);
        }

        /// <summary>
        /// Sorting by org id makes the summary's order the same whatever order the entries arrive
        /// in.
        /// </summary>
        private PatientThreadUnreadSummary ConstructPatientThreadUnreadSummary(IList<PatientThreadUnreadSummary.OrgUnread> ous)
        {
            ImmutableArray<PatientThreadUnreadSummary.OrgUnread> orgIds =
                ous
                    .OrderBy(ou => ou.Org.Id)
                    .ToImmutableArray();

            return new PatientThreadUnreadSummary(orgIds);
        }

        /// <summary>
        /// An org with no ValviRelId gives an empty set. If the latest org is not already in
        /// groupOrgs, the result is only that org and the other group orgs are dropped. If it is
        /// already there, Add returns the set unchanged.
        /// </summary>
        private static ImmutableHashSet<OrgId> CreateOrgIds(ImmutableHashSet<OrgId> groupOrgs, OrganisationIdentity latestOrg)
        {
            if (latestOrg.ValviRelId == null)
            {
                return ImmutableHashSet<OrgId>.Empty;
            }

            var latestOrgId = OrgId.Create(latestOrg.ValviRelId.Value);
            if (!groupOrgs.ContainsSafe(latestOrgId))
            {
                return ImmutableHashSet.Create(latestOrgId);
            }

            return groupOrgs.Add(latestOrgId);

        }

        /// <summary>
        /// Keeps only Org and Unreads from each entry before serialising, so no other OrgUnread
        /// member goes into the stored string.
        /// </summary>
        private string StorePatientThreadUnreadSummary(PatientThreadUnreadSummary p)
        {
            return p.OrgUnreadMessages.Select(s => new
            {
                s.Org,
                s.Unreads
            }).ToImmutableArray().SerializeSimple();
        }
    }
}
