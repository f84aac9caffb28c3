/*
 * Wraps a nullable list of per-location security tokens and signatures.
 */
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto;

public class GetCurrentPatientCredentialsResponse
{
	public ImmutableArray<AltatecGPSoCGetCurrentPatientDetails>? Signatures { get; set; }
}
