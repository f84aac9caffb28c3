/*
 * Lists SystmOne API keys, one entry per environment; None is the enum's default value.
 */
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto;

public class SystmOneCredentials
{
	public ImmutableArray<SystmOneEnvironmentDetails>? Credentials { get; set; }
}

public class SystmOneEnvironmentDetails
{
	public enum EnvironmentType
	{
		None,
		Development,
		Production,
	}

	public EnvironmentType Environment { get; set; }

	public string ApiKey { get; set; }
}
