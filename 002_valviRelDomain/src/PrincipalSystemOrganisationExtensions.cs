/*
 * Derives two facts from an organisation's connection: whether it can write to the patient record,
 * and which principal system type it maps to.
 */
using System;

namespace valviRel.Domain
{
    public static class PrincipalSystemOrganisationExtensions
    {
        /// <summary>
        /// Write access needs a local system connection or an AltatecGPSoC connection. An
        /// AltatecPartnerApi connection without a local connection therefore gives false, even
        /// though both map to Altatec below.
        /// </summary>
        public static bool CanWriteToRecord(this IPrincipalSystemOrganisation organisation) =>
            organisation.HasLocalSystemConnection || organisation.ConnectionType == PrincipalSystemConnectionType.AltatecGPSoC;

        /// <summary>
        /// Both Altatec connection types map to Altatec. None, or any unlisted value, throws, so check
        /// the connection before calling.
        /// </summary>
        public static PrincipalSystemType PrincipalSystemType(this IPrincipalSystemOrganisation organisation) =>
            organisation.ConnectionType switch
            {
                PrincipalSystemConnectionType.AltatecPartnerApi => Domain.PrincipalSystemType.Altatec,
                PrincipalSystemConnectionType.AltatecGPSoC => Domain.PrincipalSystemType.Altatec,
                PrincipalSystemConnectionType.SystmOne => Domain.PrincipalSystemType.SystmOne,
                PrincipalSystemConnectionType.Vision => Domain.PrincipalSystemType.Vision,
                PrincipalSystemConnectionType.Server => Domain.PrincipalSystemType.Server,
                PrincipalSystemConnectionType.None => throw new ArgumentOutOfRangeException(),
                _ => throw new ArgumentOutOfRangeException()
            };
    }
}
