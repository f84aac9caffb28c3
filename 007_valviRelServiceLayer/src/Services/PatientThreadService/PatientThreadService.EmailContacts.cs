/*
 * Manages external email contacts for the current organisation: each method calls the API client,
 * maps any returned contact DTO into an EmailContact through _MapEmailContact, and on success
 * pushes it into that organisation's email model so the local cache follows the server. Most
 * methods run inside _PerformWithOrgId or _WithOrgId, which hand the organisation id to the
 * lambda; AddContact instead looks up the per-org model itself and stops early when there is none.
 * Failures are logged and returned as Fail results, except in the two void update methods, which
 * only log. The search and list calls time the request and report success and duration to
 * analytics trackers. The coded-event methods at the end both forward to
 * _WriteConversationToRecord.
 */
using System;
using System.Collections.Immutable;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.ClinicianMessaging.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.RoutingService;
using valviRel.ServiceLayer.PreferencesService;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.MedicalRecord;
using Serilog;

#nullable enable
namespace valviRel.ServiceLayer.Services.PatientThreadService
{
	public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
	{
		#region public methods - contact management

        public async Task UpdateGlobalContact(EmailContact contact)
		{
			// Only the institution id, service id and RowVersionBase64 are sent here; display
			// name, notes, phone and website go through UpdateOrganisationContactData, which sends
			// the separate organisation-data row version.
			UpdateGlobalContactRequest updateRequest = new UpdateGlobalContactRequest
			{
				InstitutionId = contact.Institution?.Id,
				ServiceId = contact.Service?.Id,
				RowVersionBase64 = contact.RowVersionBase64
			};

			await _PerformWithOrgId(async orgId =>
			{
				WrappedHttpResult<UpdateGlobalContactResponse> updateResult = await _apiClient.ExternalEmailUpdateGlobalContactWithResponse(orgId.Id, contact.ExternalEmailContactId, updateRequest);
				if (!updateResult.Success)
				{
					Log.Warning("Unable to update contact with ID {ContactId}: {Error}", contact.ExternalEmailContactId, updateResult.Error);

					// The failure is only logged: callers get a completed task either way, and the
					// cached contact is left as it was.
					return;
				}

				// The contact the server returned, not the caller's input, is mapped and cached,
				// so the cache holds the server's copy, including the row versions it sent back.
				EmailContact updatedEmailContact = _MapEmailContact(updateResult.Result.Contact, EmailContactSourceType.OrganisationContact);
				_dataModel.GetEmailModel(orgId).AddOrUpdateContacts(ImmutableArray.Create(updatedEmailContact));
			});
		}

		public async Task UpdateOrganisationContactData(EmailContact contact)
		{
			// This request carries OrganisationContactDataRowVersionBase64 rather than
			// RowVersionBase64, so the two update paths each send their own version field.
			UpdateOrganisationContactDataRequest updateRequest = new UpdateOrganisationContactDataRequest
			{
				DisplayName = contact.DisplayName,
				Notes = contact.Notes,
				PhoneNumber = contact.PhoneNumber,
				WebsiteUrl = contact.WebsiteUrl,
				RowVersionBase64 = contact.OrganisationContactDataRowVersionBase64,
			};

			await _PerformWithOrgId(async orgId =>
			{
				WrappedHttpResult<UpdateOrganisationContactDataResponse> updateResult = await _apiClient.ExternalEmailUpdateOrganisationContactDataWithResponse(orgId.Id, contact.ExternalEmailContactId, updateRequest);
				if (!updateResult.Success)
				{
					Log.Warning("Unable to update contact with ID {ContactId}: {Error}", contact.ExternalEmailContactId, updateResult.Error);

					return;
				}

				EmailContact updatedEmailContact = _MapEmailContact(updateResult.Result.Contact, EmailContactSourceType.OrganisationContact);
				_dataModel.GetEmailModel(orgId).AddOrUpdateContacts(ImmutableArray.Create(updatedEmailContact));
			});
		}

		public async Task<Result> HideContact(EmailContact contact)
		{
			return await _PerformWithOrgId(async primaryOrgId =>
			{
				// The hide call returns a plain Result with no contact body, so the cached copy
				// has to be rebuilt locally below.
				Result result = await _apiClient.ExternalEmailHideContact(primaryOrgId.Id, contact.ExternalEmailContactId);
				if (!result.Success)
				{
					Log.Warning("Unable to remove contact with ID {ContactId}: {Error}", contact.ExternalEmailContactId, result.Error);

					return Result.Fail(result.Error);
				}

				// Every field is copied from the input except hidden, which is forced to true;
				// both row versions are copied unchanged, because no fresh values come back from
				// the hide call.
				EmailContact updatedEmailContact = new EmailContact(contactIdentity: contact.ExternalEmailContactId,
					emailAddress: contact.EmailAddress,
					displayName: contact.DisplayName,
					organisationName: contact.OrganisationName,
					service: contact.Service,
					institution: contact.Institution,
					sourceType: contact.ContactSourceType,
					hidden: true,
					notes: contact.Notes,
					rowVersionBase64: contact.RowVersionBase64,
					organisationContactDataRowVersionBase64: contact.OrganisationContactDataRowVersionBase64,
					phoneNumber: contact.PhoneNumber,
					websiteUrl: contact.WebsiteUrl);
				_dataModel.GetEmailModel(primaryOrgId).AddOrUpdateContacts(ImmutableArray.Create(updatedEmailContact));

				return Result.Succeed();
			});
		}

        public async Task<WrappedResult<EmailContact>> GetContactByEmailAddress(string emailAddress)
		{
			return await _WithOrgId(async orgId =>
			{
				WrappedHttpResult<GetContactResponse> result = await _apiClient.GetContactByEmailAddressWithResponse(orgId.Id, emailAddress);

				// A successful response whose Contact is null is not treated as found; it falls
				// through to the checks below.
				if (result.Success && result.Result.Contact != null)
				{
					return WrappedResult.Create(_MapEmailContact(result.Result.Contact, EmailContactSourceType.OrganisationContact));
				}

				// Message may be null, and then the null-conditional makes the comparison false. A
				// 404 gives "Contact not found" without logging, while any other failure, or a
				// success with no contact, is logged and reported as a general error.
				if (result.Message?.StatusCode == HttpStatusCode.NotFound)
				{
					return WrappedResult.Fail<EmailContact>("Contact not found");
				}

				Log.Warning("Unable to get contact with email {UnmaskedEmail}: {Error}", emailAddress, result.Error);
				return WrappedResult.Fail<EmailContact>("Error getting contact with email " + emailAddress);
			});
		}

		/// <summary>
		/// Searches for contacts
		/// </summary>
        public async Task<WrappedResult<ContactSearchResults>> SearchContacts(string? searchTerm,
			bool isContactBrowserOrigin = true,
			CancellationToken cancellationToken = default)
		{
			return await _WithOrgId(async orgId =>
				{
					// The stopwatch starts before the awaited call and is read after it, so the
					// elapsed milliseconds sent to the tracker include the whole API round trip.
					IStopWatch contactSearchResponseWatch = _systemCalls.StopwatchStartNew();

					WrappedHttpResult<GetContactsResponse> result =
						await _apiClient.ExternalEmailSearchContactsWithResponse(orgId.Id,
							ContactSortParam.RecentlyContacted, searchTerm,
							limit: null,
							cancellationToken);

					// The flag only picks which tracker records the timing; it defaults to true,
					// so callers outside the contact browser must pass false for the timing to go
					// to the external email tracker.
					if (isContactBrowserOrigin)
					{
						_contactBrowserTracker.TrackClinicianContactSearchAllLoaded(result.Success,
							contactSearchResponseWatch.Elapsed.TotalMilliseconds);
					}
					else
					{
						_externalEmailTracker.TrackClinicianContactSearchAllLoaded(result.Success, contactSearchResponseWatch.Elapsed.TotalMilliseconds);
					}

					if (result.Success)
					{
						// The results are accepted only when the server gives a total count and
						// reports that it used the same search term that was asked for, compared
						// with string ==, so two nulls match. For example, a request for "smi"
						// answered with AppliedSearchTerm "smith" is rejected and ends as a
						// failure.
						if (result.Result.TotalContactCount != null && result.Result.AppliedSearchTerm == searchTerm)
						{
							int count = result.Result.TotalContactCount.Value;
							ImmutableArray<EmailContact> contacts = result.Result.Contacts.ToImmutableArray(x => _MapEmailContact(x, EmailContactSourceType.OrganisationContact));
							string? appliedSearchTerm = result.Result.AppliedSearchTerm;

							return WrappedResult.Create(new ContactSearchResults(count, contacts, appliedSearchTerm));
						}
					}

					// A successful result that reaches this point failed one of the two checks
					// above; the log records which check failed, using booleans rather than the
					// values themselves.
					if (result.Success)
					{
						Log.Error("Should be unreachable: contact count value {ContactCountValue}, search term match {SearchTermMatch}",
							result.Result.TotalContactCount.HasValue,
							result.Result.AppliedSearchTerm == searchTerm);
					}
					else
					{
						Log.Warning("Unable to search contacts: {Error}", result.Error);
					}

					// All non-returning paths, whether an HTTP failure or a rejected success, give
					// the caller the same failure message.
					return WrappedResult.Fail<ContactSearchResults>("Error searching contacts");
				});
		}

		/// <summary>
		/// Gets contacts
		/// </summary>
        public async Task<WrappedResult<ContactSearchResults>> GetContacts(
			ContactSortDirection sortBy,
			int? limit = null,
			CancellationToken cancellationToken = default)
		{
			return await _WithOrgId(async orgId =>
				{
					IStopWatch contactSearchResponseWatch = _systemCalls.StopwatchStartNew();

					// This is the same search endpoint that SearchContacts uses, called here with
					// no search term, the caller's sort order converted by ToDto, and the caller's
					// limit, which may be null.
					WrappedHttpResult<GetContactsResponse> result =
						await _apiClient.ExternalEmailSearchContactsWithResponse(orgId.Id,
							sortBy.ToDto(),
							searchTerm: null, limit: limit, cancellationToken);

					// All list loads are reported through the external email tracker, along with
					// the sort order's enum name.
					_externalEmailTracker.TrackClinicianContactGetAllLoaded(
						result.Success, contactSearchResponseWatch.Elapsed.TotalMilliseconds, true, sortBy.ToString());

					if (result.Success)
					{
						// Unlike SearchContacts, no check of the applied search term is made here;
						// only a missing total count turns a successful response into a failure.
						if (result.Result.TotalContactCount != null)
						{
							int count = result.Result.TotalContactCount.Value;
							ImmutableArray<EmailContact> contacts = result.Result.Contacts.ToImmutableArray(x => _MapEmailContact(x, EmailContactSourceType.OrganisationContact));

							// The applied search term is always null here, because none was sent.
							return WrappedResult.Create(new ContactSearchResults(count, contacts, null));
						}
					}

					Log.Warning("Unable to get contacts: {Error}", result.Error);
					return WrappedResult.Fail<ContactSearchResults>("Error getting contacts");
				});
		}

        public async Task<WrappedResult<EmailContactNdrDetails>> GetNdrDetails(string emailAddress)
		{
			return await _WithOrgId(async orgId =>
			{
				// Any failure, including a not-found status, gives the same logged failure; a
				// successful response is mapped by _MapNdrDetails.
				WrappedHttpResult<GetNdrContactResponse> result = await _apiClient.GetNdrContactByEmailAddressWithResponse(orgId.Id, emailAddress);
				if (result.Success)
				{
					return WrappedResult.Create(_MapNdrDetails(result.Result));
				}

				Log.Warning("Unable to get NDR details for email address {UnmaskedEmail}: {Error}", emailAddress, result.Error);

				return WrappedResult.Fail<EmailContactNdrDetails>("Error checking for NDR details for email " + emailAddress);
			});
		}

		public async Task<ConflictResult<EmailContact>> AddContact(EmailContact contact)
		{
			// The per-org model is looked up directly, passing false and the method name. With no
			// model the method returns a failure without calling the API, and the same model
			// object later receives the new contact.
			PerOrgModel? model = _dataModel.GetModelForCurrentOrg(false, $"{nameof(AddContact)}");
			if (model is null)
			{
				return ConflictResult.Fail<EmailContact>("Could not determine organisation");
			}

			AddContactRequest request = new AddContactRequest
			{
				EmailAddress = contact.EmailAddress,
				DisplayName = contact.DisplayName,
				Notes = contact.Notes,
				PhoneNumber = contact.PhoneNumber,
				WebsiteUrl = contact.WebsiteUrl,
				ServiceId = contact.Service?.Id,
				InstitutionId = contact.Institution?.Id
			};

			WrappedHttpResult<ExternalEmailContact> result = await _apiClient.AddContactWithResponse(model.OrgId.Id, request);
			// The conflict check comes before the Success check. A conflict response that carries
			// a contact returns that contact with the conflict flag set to true, and the cache is
			// not updated.
			if (result.Message?.StatusCode == HttpStatusCode.Conflict && result.Result is not null)
			{
				return ConflictResult.Create(_MapEmailContact(result.Result, EmailContactSourceType.OrganisationContact), true);
			}

			if (result.Success)
			{
				// A newly added contact is cached and returned with the conflict flag set to
				// false.
				EmailContact updatedEmailContact = _MapEmailContact(result.Result, EmailContactSourceType.OrganisationContact);
				model.EmailModel.AddOrUpdateContacts(ImmutableArray.Create(updatedEmailContact));

				return ConflictResult.Create(updatedEmailContact, false);
			}

			Log.Warning("Unable to add contact with email {UnmaskedEmail}: {Error}", contact.EmailAddress, result.Error);

			return ConflictResult.Fail<EmailContact>("Error adding contact with email " + contact.EmailAddress);
		}

		public async Task<WrappedResult<EmailContact>> UpdateContact(EmailContact contact)
		{
			return await _WithOrgId(async orgId =>
			{
				// This request sends both RowVersionBase64 and
				// OrganisationContactDataRowVersionBase64, because it updates the global fields
				// and the organisation fields in one call.
				UpdateContactRequest request = new UpdateContactRequest
				{
					DisplayName = contact.DisplayName,
					Notes = contact.Notes,
					ServiceId = contact.Service?.Id,
					InstitutionId = contact.Institution?.Id,
					PhoneNumber = contact.PhoneNumber,
					WebsiteUrl = contact.WebsiteUrl,
					RowVersionBase64 = contact.RowVersionBase64,
                    OrganisationContactDataRowVersionBase64 = contact.OrganisationContactDataRowVersionBase64,
				};

				WrappedHttpResult<ExternalEmailContact> result = await _apiClient.UpdateContactWithResponse(orgId.Id, contact.ExternalEmailContactId, request);
				if (result.Success)
				{
					EmailContact updatedEmailContact = _MapEmailContact(result.Result, EmailContactSourceType.OrganisationContact);
					_dataModel.GetEmailModel(orgId).AddOrUpdateContacts(ImmutableArray.Create(updatedEmailContact));

					// The mapped server copy is returned as well as cached, so callers can use it
					// for their next update.
					return WrappedResult.Create(updatedEmailContact);
				}

				Log.Warning("Unable to update contact with ID {ContactId}: {Error}", contact.ExternalEmailContactId, result.Error);

				return WrappedResult.Fail<EmailContact>("Error updating contact with email " + contact.EmailAddress);
			});
		}

		public async Task<WrappedResult<EmailContactMetadata>> GetContactMetadata(EmailContact contact)
		{
			return await _WithOrgId(async orgId =>
			{
				WrappedHttpResult<GetContactMetadataResponse> result = await _apiClient.GetContactMetadataWithResponse(orgId.Id, contact.ExternalEmailContactId);
				if (result.Success)
				{
					return WrappedResult.Create(_MapContactMetadata(result.Result));
				}

				// Metadata failures are not logged. A 404 gives "Metadata not found", and any
				// other failure names the contact id.
				return WrappedResult.Fail<EmailContactMetadata>(result.Message?.StatusCode == HttpStatusCode.NotFound
					? "Metadata not found"
					: "Error getting metadata for contact with ID " + contact.ExternalEmailContactId);
			});
		}

		public async Task<WrappedResult<EmailContactDirectoryMetadata>> GetContactDirectoryMetadata(EmailContact contact)
		{
			return await _WithOrgId(async orgId =>
			{
				WrappedHttpResult<GetContactDirectoryMetadataResponse> result = await _apiClient.GetContactDirectoryMetadataWithResponse(orgId.Id, contact.ExternalEmailContactId);
				if (result.Success)
				{
					return WrappedResult.Create(_MapContactDirectoryMetadata(result.Result));
				}

				// Directory metadata follows the same 404 rule as GetContactMetadata.
				return WrappedResult.Fail<EmailContactDirectoryMetadata>(result.Message?.StatusCode == HttpStatusCode.NotFound
					? "Metadata not found"
					: "Error getting directory metadata for contact with ID " + contact.ExternalEmailContactId);
			});
		}

		#endregion

		#region Coded Events

		public async Task<Result> WriteConversationToRecord(PatientEmailConversation emailConversation, bool includeAttachments)
		{
			// Writing without a reply passes null for the sent response, the address and the body,
			// and empty arrays for attachment names and extra codes, so only the conversation and
			// the attachment flag are supplied.
			return await _WriteConversationToRecord(null,
				emailConversation, null, null, ImmutableArray<string>.Empty, includeAttachments, ImmutableArray<MedicalCodeIdentity>.Empty);
		}

		public async Task<Result> WriteConversationWithReplyToRecord(ExternalEmailSentResponse? sentMessageResponse,
			PatientEmailConversation emailConversation,
			string? emailAddress, string? emailBody,
			ImmutableArray<string> attachmentNames,
			bool includeAttachments,
			ImmutableArray<MedicalCodeIdentity> additionalSnomedCodes)
		{
			// All arguments are passed through unchanged, in the same order, to the shared writer.
			return await _WriteConversationToRecord(sentMessageResponse, emailConversation,
				emailAddress, emailBody, attachmentNames, includeAttachments, additionalSnomedCodes);
		}

		#endregion
	}
}
