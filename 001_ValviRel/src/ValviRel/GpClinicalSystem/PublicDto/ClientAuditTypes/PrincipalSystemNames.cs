/*
 * Names of principal systems as string constants, each equal to its own identifier through nameof.
 */
namespace valviRel.GpClinicalSystem.PublicDto.ClientAuditTypes
{
	public static class PrincipalSystemNames
	{
		public const string AltatecWeb = nameof(AltatecWeb);
		public const string SystmOne = nameof(SystmOne);
		public const string Vision = nameof(Vision);
		public const string AltatecWebPartnerApi = nameof(AltatecWebPartnerApi);
	}
}
