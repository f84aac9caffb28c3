/*
 * Holds credential lists for Altatec connections: partner-API entries carry a ServerAddress, GPSoC
 * entries a ServerUri, and both inherit SupplierId and Location from the abstract bases. Each
 * wrapper's array is nullable, so a missing list stays distinct from an empty one.
 */
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto;

public class AltatecPartnerApiCredentials
{
	public ImmutableArray<AltatecLocationPartnerDetails>? Credentials { get; set; }
}

public class AltatecGPSoCCredentials
{
	public ImmutableArray<AltatecGPSoCLocationDetails>? Credentials { get; set; }
}

public abstract class AltatecLocationDetails
{
	public enum LocationType
	{
		/// <summary>
		/// None is the enum's default value, so an unset Location reads as None.
		/// </summary>
		None,
		Development,
		EnglandAndNI,
		Wales,
		Jersey
	}

	public LocationType Location { get; set; }
}

public abstract class AltatecLocationWithSupplier : AltatecLocationDetails
{
	public string SupplierId { get; set; }

}

public class AltatecLocationPartnerDetails : AltatecLocationWithSupplier
{
	public string ServerAddress { get; set; }
}

public class AltatecGPSoCLocationDetails : AltatecLocationWithSupplier
{
	public string ServerUri {  get; set; }
}

/// <summary>
/// Derives straight from AltatecLocationDetails, so it carries a location but no SupplierId.
/// </summary>
public class AltatecGPSoCGetCurrentPatientDetails : AltatecLocationDetails
{
	public string SecurityToken { get; set; }
	public string Signature { get; set; }
}
