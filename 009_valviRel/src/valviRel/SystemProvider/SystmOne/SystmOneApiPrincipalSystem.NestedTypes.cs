/*
 * Supporting members and nested types for the SystmOne connection: fixed timeouts, a helper that
 * reads the reply to one request, a reader for consultation item fields, and immutable holders for
 * clinics, slots, records, organisations, users and per-connection data. SystmOneData owns a
 * network stream together with its device id and key, and passes all three to a function supplied
 * by the caller. GetAttachmentsRequestCache keeps attachment lookups for 120 seconds per request
 * identity, storing Lazy values under a lock so callers that find the same entry share its result.
 * Errors builds the shared national-code mismatch result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

using Valvirel.Library.Extensions;

using valviRel.Domain;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Xml;

namespace valviRel.SystemProvider.SystmOne
{
	public partial class SystmOneApiPrincipalSystem : ISystmOneApiPrincipalSystem, IPrincipalSystemApi, IDisposable
	{
		/// <summary>
		/// All timeouts are fixed: 90 s for stream reads and medical record replies, 20 s for HTTP
		/// requests, 40 s for appointment creation replies.
		/// </summary>
		private static readonly TimeSpan _streamReadTimeout = TimeSpan.FromSeconds(90);
		private static readonly TimeSpan _httpRequestTimeout = TimeSpan.FromSeconds(20);
		private static readonly TimeSpan _medicalRecordResponseTimeout = TimeSpan.FromSeconds(90);
		private static readonly TimeSpan _createAppointmentResponseTimeout = TimeSpan.FromSeconds(40);

		/// <summary>
		/// Delegates to _GetRawResponse with _ReadResponse&lt;TRequest&gt; as the reader and null
		/// for the last argument, then returns the request itself next to the reply and success
		/// flag.
		/// </summary>
		private (string response, bool success, TRequest req) _GetResult<TRequest>(TRequest req, Stream networkStream, string systmOneApiKey, string deviceId)
			where TRequest : ClientIntegrationRequest
		{
			var (response, success) = _GetRawResponse(req, networkStream, systmOneApiKey, deviceId, _ReadResponse<TRequest>, null);
			return (response, success, req);
		}

		/// <summary>
		/// Severity, linked problem guid and review flag come only from a ProblemItem; for any
		/// other item all three are null. A ProblemItem whose Problem is null still yields
		/// isReview, while severity and guid stay null.
		/// </summary>
		private (string freeText, ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode code, NumericItem numericItem, ConsultationItemType type, string severity, Guid? linkedProblemGuid, bool? isReview) _GetConsultationItemData(ConsultationItem item)
		{
			var problemItem = item as ProblemItem;
			var problem = problemItem?.Problem;

			return (
				freeText: item.FreeText,
				code: _MapClinicalCode(item.CodedTerm),
				numericItem: item.NumericItem,
				type: item.Type,
				severity: problem == null ? null : SystmOneEnumExtensions.ToSystmOne(problem.Severity),
				linkedProblemGuid: problem?.LinkedProblemGuid,
				isReview: problemItem?.IsReview);
		}

		/// <summary>
		/// Goes through _systemCalls instead of reading the temp path directly.
		/// </summary>
		private string _GetTempPath()
		{
			return _systemCalls.PathGetTempPath();
		}

		/// <summary>
		/// Immutable description of one clinic: its user, site, clinic type and the slots offered.
		/// </summary>
		private class SystmOneClinic
		{
			public SystmOneClinic(string userName, string siteName, string clinicType, ImmutableList<SystmOneAppointmentSlot> slots)
			{
				UserName = userName;
				SiteName = siteName;
				ClinicType = clinicType;
				Slots = slots;
			}

			public string UserName { get; }
			public string SiteName { get; }
			public string ClinicType { get; }
			public ImmutableList<SystmOneAppointmentSlot> Slots { get; }
		}

		private class SystmOneAppointmentSlot
		{
			public SystmOneAppointmentSlot(string slotType, DateTime startTime, double durationMinutes)
			{
				SlotType = slotType;
				StartTime = startTime;
				DurationMinutes = durationMinutes;
			}

			public string SlotType { get; }
			public DateTime StartTime { get; }
			public double DurationMinutes { get; }
		}

		/// <summary>
		/// Parsed patient record reply paired with the organisation national code it was fetched
		/// under; SystemOneRawRecordData below holds the unparsed text instead.
		/// </summary>
		private class SystemOneRecordData
		{
			public SystemOneRecordData(GetPatientRecordResponse recordResponse, string nationalCode)
			{
				RecordResponse = recordResponse;
				NationalCode = nationalCode;
			}

			public GetPatientRecordResponse RecordResponse { get; }
			public string NationalCode { get; }
		}

		private class SystemOneRawRecordData
		{
			public SystemOneRawRecordData(string rawRecordResponse, string nationalCode)
			{
				RawRecordResponse = rawRecordResponse;
				NationalCode = nationalCode;
			}

			public string RawRecordResponse { get; }
			public string NationalCode { get; }
		}
		
		/// <summary>
		/// Connection type is fixed to SystmOne and a local system connection is always reported.
		/// </summary>
		private class SystmOneOrganisation : IPrincipalSystemOrganisation
		{
			public PrincipalSystemConnectionType ConnectionType { get; } = PrincipalSystemConnectionType.SystmOne;
			public bool HasLocalSystemConnection { get; } = true;

			public SystmOneOrganisation(string name, string nationalCode, string phoneNumber, Address address, IEnumerable<SystmOneUser> users, ImmutableHashSet<string> slotTypes, ImmutableHashSet<string> siteNames)
			{
				Name = name;
				NationalCode = nationalCode;
				PhoneNumber = phoneNumber;
				Address = address;
				Users = users.ToImmutableArray(x => x as IPrincipalSystemUser);
				SlotTypes = slotTypes;
				SiteNames = siteNames;
				// A set, so a user name that appears twice is stored once.
				UserNames = users.ToImmutableHashSet(x => x.UserName);

				// sometimes there can be duplicate users
				// so instead of .ToImmutableDictionary() use a fail safe method which doesn't throw on a duplicate
				UserNameToDisplayNameMap = users.GroupBy(x => x.UserName).ToImmutableDictionary(x => x.Key, x => x.OrderBySafe(a => a.DisplayName).First().DisplayName.TrimSafe());
			}

			public string Name { get; }
			public string NationalCode { get; }
			public string PhoneNumber { get; }
			public Address Address { get; }
			public ImmutableArray<IPrincipalSystemUser> Users { get; }
			public ImmutableHashSet<string> SlotTypes { get; }
			public ImmutableHashSet<string> SiteNames { get; }

			private ImmutableHashSet<string> UserNames { get; }
			private ImmutableDictionary<string, string> UserNameToDisplayNameMap { get; }

			/// <summary>
			/// An unknown user name still yields a Clinician, with a null display name from
			/// GetValueOrDefault.
			/// </summary>
			public Clinician GetClinician(string userName)
			{
				return new Clinician(userName, UserNameToDisplayNameMap.GetValueOrDefault(userName));
			}

			public bool HasSite(string siteName)
			{
				return SiteNames.Contains(siteName);
			}

			public bool HasSlotType(string slotType)
			{
				return SlotTypes.Contains(slotType);
			}

			public bool HasUser(string userName)
			{
				return UserNames.Contains(userName);
			}
		}

		/// <summary>
		/// Id is nullable, so a user may have no numeric id.
		/// </summary>
		private class SystmOneUser : IPrincipalSystemUser
		{
			public PrincipalSystemConnectionType ConnectionType { get; } = PrincipalSystemConnectionType.SystmOne;

			public SystmOneUser(int? id, string displayName, string uniqueId, string userName, UserRole role)
			{
				Id = id;
				DisplayName = displayName;
				UniqueId = uniqueId;
				UserName = userName;
				Role = role;
			}

			public int? Id  { get; }
			public string DisplayName { get; }
			public string UniqueId { get; }
			public string UserName { get; }
			public UserRole Role { get; }
		}

		private class SystmOnePatientDemographicsWithRegistration : IPatientDemographicsWithRegistration
		{
			public SystmOnePatientDemographicsWithRegistration(IPatientDemographics patientDemographics, PatientRegistration patientRegistration)
			{
				PatientDemographics = patientDemographics;
				PatientRegistration = patientRegistration;
			}

			public IPatientDemographics PatientDemographics { get; }
			public PatientRegistration PatientRegistration { get; }
		}

		/// <summary>
		/// Owns the network stream: disposing this object disposes the stream, so it must not be
		/// used afterwards.
		/// </summary>
		private class SystmOneData : IDisposable
		{
			private readonly Stream _networkStream;
			private readonly string _deviceId;
			private readonly string _apiKey;

			public SystmOneData(Stream networkStream, string deviceId, string apiKey, SystmOneUser user, SystmOneOrganisation organisation)
			{
				_networkStream = networkStream;
				_deviceId = deviceId;
				_apiKey = apiKey;
				User = user;
				Organisation = organisation;
			}

			/// <summary>
			/// The API key is passed in the encryptionKey position of the tuple; the stream is
			/// handed over as is, with no locking around its use.
			/// </summary>
			public (string response, bool success) PerformOnStream(Func<(Stream stream, string encryptionKey, string deviceId), (string response, bool success)> fnPerform)
			{
				return fnPerform((_networkStream, _apiKey, _deviceId));
			}

			public void Dispose()
			{
				_networkStream.Dispose();
			}

			public SystmOneUser User { get; }
			public SystmOneOrganisation Organisation { get; }
		}

		private class GetAttachmentsRequestCache
		{
			/// <summary>
			/// Keyed by the serialized request identity; each entry holds the Lazy result and the
			/// time the entry was added.
			/// </summary>
			private readonly Dictionary<string, (Lazy<SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>>> cache, DateTime dateTime)> _cache = new Dictionary<string, (Lazy<SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>>> cache, DateTime dateTime)>();
			private readonly TimeSpan _cachePeriod = TimeSpan.FromSeconds(120);
			private readonly ISystemCalls _systemCalls;

			public GetAttachmentsRequestCache(ISystemCalls systemCalls)
			{
				_systemCalls = systemCalls;
			}

			/// <summary>
			/// Value is read after _GetCreateLocked returns, so the lock is not held while
			/// fnGetResult runs on first access.
			/// </summary>
			public SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> TryGetCachedResult(FunctionParametersIdentity identity, Func<SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>>> fnGetResult)
			{
				return _GetCreateLocked(identity.SerializeSimple(), fnGetResult).Value;
			}
			
			private Lazy<SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>>> _GetCreateLocked(string key, Func<SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>>> fnGetResult)
			{
				// Expiry, lookup and insertion all happen under a lock on the dictionary, so
				// concurrent callers see one entry per key.
				lock (_cache)
				{
					// remove outdated and any (unlikely) caches which faulted
					_cache
						.FilterToImmutableList(x => x.Value.dateTime + _cachePeriod < _systemCalls.DateTimeNow || (x.Value.cache.IsValueCreated && !x.Value.cache.Value.Success))
						.ForEach(kvp => _cache.Remove(kvp.Key));

					// if we have the cache, use it
					var cacheResult = _cache.TryGetStruct(key);
					// A hit returns the stored Lazy even if its value is still unevaluated, so
					// both callers get the same result.
					if (cacheResult.HasValue)
						return cacheResult.Value.cache;

					// generate a new lazy cache item
					var cache = LazyHelper.Create(fnGetResult, true);
					// The timestamp records when the entry was added, not when its value finished,
					// so a slow fetch uses up part of its 120 s.
					_cache[key] = (cache, _systemCalls.DateTimeNow);
					return cache;
				}
			}
		}

		/// <summary>
		/// Shared error result returned when the organisation national code does not match.
		/// </summary>
		private static class Errors
		{
			public static SystemProviderResult<T> NationalCodeMismatch<T>()
			{
				return SystemProviderResult.Error<T>("Mismatched Organisation National Code", MessageType.NationalCodeMismatch);
			}
		}
	}
}
