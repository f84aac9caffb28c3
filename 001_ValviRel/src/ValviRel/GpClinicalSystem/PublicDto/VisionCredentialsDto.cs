/*
 * Lists Vision supplier and system codes per environment, inside a nullable array so an absent
 * list differs from an empty one.
 */
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto;

public class VisionCredentials
{
	public ImmutableArray<VisionEnvironmentDetails>? Credentials { get; set; }
}

public class VisionEnvironmentDetails
{
	public enum EnvironmentType
	{
		None,
		Development,
		Production,
	}

	public EnvironmentType Environment { get; set; }

	public string SupplierCode { get; set; }

	public string SystemCode { get; set; }
}
