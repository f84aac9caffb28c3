/*
 * Names a patient by identifier and identification type, and an entity by GUID and entity type.
 */
using System;
using Altatec.TransactionIM.Client.Common;

namespace valviRel.SystemProvider.GPSoC.Models
{
	public class DeleteInfo
	{
		public string PatientIdentifier { get; set; }

		public PatientIdentificationType PatientIdentificationType { get; set; }

		public Guid EntityGuid { get; set; }

		public EntityType EntityType { get; set; }
	}
}
