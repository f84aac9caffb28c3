/*
 * Identifies a patient by an identifier string plus the type of that identifier.
 */
using Altatec.TransactionIM.Client.Common;

namespace valviRel.SystemProvider.GPSoC.Models
{
	public class SwapPatientInfo
	{
		public string PatientIdentifier { get; set; }

		public PatientIdentificationType PatientIdentificationType { get; set; }
	}
}
