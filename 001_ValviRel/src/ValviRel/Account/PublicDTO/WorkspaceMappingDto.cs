/*
 * Request records that link a workspace organisation to an address or to an NHS organisation. The
 * ids are nullable ints, so [Required] rejects missing ids.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto;

public record WorkspaceToAddressMappingRequest(
	[Required] int? OrganisationId,
	string OrganisationName,
	string OrganisationPostcode,
	string OrganisationOdsCode
);

public record WorkspaceToNhsOrganisationMappingRequest(
	[Required] int? OrganisationId,
	[Required] int? NhsOrganisationId
);
