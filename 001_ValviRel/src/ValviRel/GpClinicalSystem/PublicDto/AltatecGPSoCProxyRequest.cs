/*
 * Describes one request sent through the GPSoC proxy: Type picks the operation, Parameters give
 * its typed string values, and the other fields identify the location, user, client, session and
 * request. Most members are nullable, so an omitted value stays distinct from a default.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto;

public class AltatecGPSoCProxyRequest
{
	public AltatecLocationDetails.LocationType? Location { get; set; }

	public string NationalCode { get; set; }

	public string UserLogonName { get; set; }

	public ApiType? Type { get; set; }

	public ImmutableArray<ApiParameter>? Parameters { get; set; }

	public DateTimeOffset? LocalTimestamp { get; set; }

	public string ClientVersion { get; set; }

	public string MachineId { get; set; }

	public string SessionId { get; set; }

	public int? ValviRelOrgId { get; set; }

	public string IdempotencyToken { get; set; }

	public class ApiParameter
	{
		public ParameterType Type { get; set; }

		public string Value { get; set; }

		public enum ParameterType
		{
			/// <summary>
			/// None is the default, so a parameter built without a Type reads as None.
			/// </summary>
			None,
			NHSNumber,
			SearchTerm,
			WriteToRecordXml,
			DocumentId
		}
	}

	public enum ApiType
	{
		None,
		GetCurrentPatientId,
		GetPatientDemographics,
		GetMedicalRecord,
		WriteToRecord,
		SearchPatients,
		ValidateServerPermissions,
		GetAttachments,
		GetAttachmentData
	}
}
