using System;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services
{
    public static class PrincipalSystemConnectionTypeExtensions
    {
        /// <summary>
        /// Maps the domain connection type to the shared DTO type. Server (a manually chosen organisation) has no DTO counterpart
        /// and yields null, so callers must handle a missing value. None and any unlisted value
        /// throw.
        /// </summary>
        public static PrincipalSystemConnectionType? MapConnectionType(this Domain.PrincipalSystemConnectionType connectionType)
        {
            switch (connectionType)
            {
                case Domain.PrincipalSystemConnectionType.AltatecPartnerApi:
                    return PrincipalSystemConnectionType.AltatecPartnerApi;
                case Domain.PrincipalSystemConnectionType.AltatecGPSoC:
                    return PrincipalSystemConnectionType.AltatecGPSoC;
                case Domain.PrincipalSystemConnectionType.SystmOne:
                    return PrincipalSystemConnectionType.SystmOne;
                case Domain.PrincipalSystemConnectionType.Vision:
                    return PrincipalSystemConnectionType.Vision;
                case Domain.PrincipalSystemConnectionType.Server:
                    return null;
                case Domain.PrincipalSystemConnectionType.None:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
