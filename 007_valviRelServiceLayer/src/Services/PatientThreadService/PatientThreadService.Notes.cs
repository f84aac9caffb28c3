/*
 * Adds a note to a patient ticket thread and builds the context used when working with a patient.
 * AddNote splits the note's segments by kind into text, user-tag and group-tag lists, each keeping
 * its segment's original position. It then either creates a new ticket with the note as its
 * content, or appends the note to an existing ticket and refreshes it. CreateSystemContext checks
 * the patient, user and organisation identities, resolves demographics and starts loading the
 * consent record in the background. It combines these with preferences and write permission. Both
 * methods return null rather than throwing when a required value is missing.
 */
using Valvirel.Ticket.PublicDto;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Options;
using valviRel.Shared.Patient;
using JetBrains.Annotations;
using Microsoft.Extensions.Caching.Memory;
using Serilog;
using static valviRel.ServiceLayer.Services.PatientThreadService.PatientThreadHelpers;
using static Valvirel.Library.Extensions.LazyHelper;
using TicketIdentityDto = Valvirel.Ticket.PublicDto.TicketIdentity;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using NoteSegment = valviRel.ServiceLayer.Entities.NoteSegment;
using NoteTextSegment = valviRel.ServiceLayer.Entities.NoteTextSegment;
using NoteTagSegment = valviRel.ServiceLayer.Entities.NoteTagSegment;
using NoteUserGroupTagSegment = valviRel.ServiceLayer.Entities.NoteUserGroupTagSegment;
using NoteTextSegmentDto = Valvirel.Ticket.PublicDto.NoteTextSegment;
using NoteTagSegmentDto = Valvirel.Ticket.PublicDto.NoteTagSegment;
using NoteUserGroupTagSegmentDto = Valvirel.Ticket.PublicDto.NoteUserGroupTagSegment;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
	public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
	{
        /// <summary>
        /// Returns the identity of the ticket the note ended up on, or null if any step fails.
        /// </summary>
        public async Task<TicketIdentity> AddNote(PatientTicketIdentity identity, ImmutableArray<NoteSegment> segments)
        {
            // Both branches need the organisation id for the request, so nothing is attempted
            // without it.
            var orgId = _GetValvirelOrgId();
            if (orgId == null)
            {
                Log.Error("Patient Thread: Unset OrgId when adding note");
                return null;
            }
            
            // Each segment is cast to all three kinds, so exactly one field is non-null for a
            // known kind; the index is its position in the input. For example, [text, tag, text]
            // gives text orders 0 and 2 and tag order 1, which keeps the note's interleaving. A
            // segment of any other kind matches no list and is left out.
            var maybeTaggedSegments = segments.SelectWithIndexes()
                .Select(x => new{Index = x.Index, Txt = x.Item as NoteTextSegment, Tag = x.Item as NoteTagSegment, UserTag = x.Item as NoteUserGroupTagSegment}).ToImmutableArray();

            var noteSegments = new NoteSegments {
                Texts = maybeTaggedSegments.Where(x => x.Txt != null).Select(x => new NoteTextSegmentDto {Order = x.Index, Text = x.Txt.Text}).ToImmutableArray(),
                Tags = maybeTaggedSegments.Where(x => x.Tag != null).Select(x => new NoteTagSegmentDto {Order = x.Index, UserId = x.Tag.User.Id}).ToImmutableArray(),
                UserGroupTags = maybeTaggedSegments.Where(x => x.UserTag != null).Select(x => new NoteUserGroupTagSegmentDto {Order = x.Index, UserGroupId = x.UserTag.UserGroup.Id}).ToImmutableArray()
            };

            // This is null when the patient identity is null. That blocks the create path but is
            // passed through unchanged on the existing-ticket path.
            var externalId = identity.PatientIdentity?.ToPatientExternalIdentityDto();
            // A local identity takes the create path, where this note becomes the new ticket's
            // segments.
            if (identity.IsLocal)
            {
                if (externalId == null)
                {
                    Log.Error("Patient Thread Create Ticket: Can not create tickets for unmatched patients");
                    return null;
                }
                
                // A new ticket must carry an assignee, so creation stops if no default can be
                // found.
                var assignee = GetDefaultAssignee();
                if (assignee == null)
                {
                    Log.Error("Patient Thread Create Ticket: Could not get default assignee");
                    return null;
                }
                
                var ticketCreate = new PatientTicketCreate
                {
                    OrganisationId = orgId.Id,
                    PatientId = externalId,
                    Segments = noteSegments,
                    Assignee = assignee
                };

                var ticket = await _InvokeOnApiClient(x => x.PatientThreadAddTicketWithResponse(ticketCreate));
                if (ticket != null)
                {
                    // Counted only when the API actually returned a ticket.
                    _patientThreadTracker.TrackCreatedConversation();
                }
                // A null response maps to null, so failed creation is reported the same way as the
                // earlier checks.
                return ticket?.Identity.MapTicketIdentity("AddNote");
            }
            else
            {
                // Without a DTO form of the existing ticket there is nothing to address the note
                // to; this case returns null without logging.
                var dtoIdentity = identity.TicketIdentity.ToTicketIdentityDto(true);
                if (dtoIdentity == null)
                {
                    return null;
                }
                var noteCreate = new PatientTicketNoteCreate{
                    OrganisationId = orgId.Id,
                    PatientId = externalId,
                    Segments = noteSegments,
                    TicketIdentity = dtoIdentity
                };
                // The add call is paired with a get-ticket request built from the same org,
                // patient and ticket, so the refreshed ticket is fetched after the note is added.
                var maybeTicketIdentity = await _InvokeOnApiClientAndCommandProcess(() => _ApiClientAddNoteAndRefresh(orgId, noteCreate, _BuildGetTicketRequest(orgId, externalId, dtoIdentity)));
                // The result is used only as a success flag; on success the caller's existing
                // ticket identity is returned, not one taken from the response.
                return maybeTicketIdentity ? identity.TicketIdentity : null; 
            }
        }

        /// <summary>
        /// Returns null if the patient is unmatched or the user or organisation id is unset.
        /// </summary>
        public async Task<SystemContext> CreateSystemContext([NotNull] PatientThreadPatient patient)
        {
            if (patient.PatientIdentity.IsUnmatched())
            {
                Log.Error("Patient Thread: Create System Context: Unset Patient Identity");
                return null;
            }

            var userIdentity = _identityProvider.GetUser();
            if (userIdentity.Id == null)
            {
                Log.Error("Patient Thread: Create System Context: Unset User Identity");
                return null;
            }

            var currentOrgIdentity = _identityProvider.GetOrganisation();
            if (currentOrgIdentity.ValviRelId == null)
            {
                Log.Error("Patient Thread: Create System Context: Unset Organisation Identity");
                return null;
            }

            var systemInstances = _clinicalSystemProvider.GetPrincipalSystemInstances();

            // Demographics loaded through the organisation's ticket model win, and the patient's
            // source demographics are the fallback. If both are null, demographics holding only
            // the patient identity are used.
            var demographics = await _GetDemographicsForIdAndUpdatePatient(_dataModel.GetTicketsModel(OrgId.Create(currentOrgIdentity.ValviRelId.Value)), patient.Key) ?? patient.SourceDemographics;
            var patientDemographics = demographics == null
                ? PatientDemographics.FromPatientIdOnly(patient.PatientIdentity)
                : demographics.TryUpcastToFullDemographics();

            var patientIdentity = patientDemographics.PatientIdentity;

            // A missing identifier for this organisation is only logged, and building the context
            // continues.
            if (!patientIdentity.HasPatientIdentifierForOrganisation(currentOrgIdentity.NationalCode, currentOrgIdentity.AltatecCdb))
            {
                Log.Information(
                    "PatientThread: Create System Context: PatientIdentity does not contain any identifiers for current organisation with orgId {orgId}, altatecCdb {altatecCdb}, nationalCode {nationalCode}, patientIdentifiers {patientIdentifiers}",
                    currentOrgIdentity.ValviRelId, currentOrgIdentity.AltatecCdb, currentOrgIdentity.NationalCode, patientIdentity.AllIdentitiesDisplay());
            }

            // The load is started now and registered as a running task, but not awaited, so the
            // context is returned before consent arrives. The first read of the lazy value blocks
            // on the task, and a null result becomes an empty could-not-load record.
            var consentRecordTask = _GetConsentRecordAsync(patientIdentity);
            _RegisterRunningTask(consentRecordTask);
            var patientConsentRecord = LazyHelper.Create<IConsentRecord>(
                () => consentRecordTask.Result ?? ConsentRecord.CreateEmptyCouldNotLoad,
                true);

            // Preferences fall back to the defaults when none can be loaded for this user.
            var clinicianPreferences = _localPersistence.TryLoadClinicianPreferences(userIdentity.Id) ?? ClinicianPreferences.Default;

            // This blocks on the organisation task's result; a null organisation or result gives
            // false.
            var canWriteToMedicalRecord = _clinicalSystemProvider.GetOrganisation()?.Result?.CanWriteToRecord() ?? false;

            return new SystemContext(
                userIdentity,
                currentOrgIdentity,
                systemInstances,
                canWriteToMedicalRecord,
                patientDemographics,
                patientConsentRecord,
                _appSettings.PatientAdviceSignOff,
                clinicianPreferences);
        }
    }
}
