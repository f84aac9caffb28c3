using System;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services
{
    public static class PrincipalSystemConnectionTypeExtensions
    {
        /// <summary>
        /// Maps the domain connection type to the shared DTO type. Mobile has no DTO counterpart
        /// and yields null, so callers must handle a missing value. None and any unlisted value
        /// throw.
        /// </summary>
        public static PrincipalSystemConnectionType? MapConnectionType(this Domain.PrincipalSystemConnectionType connectionType)
        {
            switch (connectionType)
            {
                case Domain.PrincipalSystemConnectionType.Desktop:
                    return PrincipalSystemConnectionType.Desktop;
                case Domain.PrincipalSystemConnectionType.GpSystemAdHoc:
                    return PrincipalSystemConnectionType.GpSystemAdHoc;
                case Domain.PrincipalSystemConnectionType.GpSystemRealTime:
                    return PrincipalSystemConnectionType.GpSystemRealTime;
                case Domain.PrincipalSystemConnectionType.Local:
                    return PrincipalSystemConnectionType.Local;
                case Domain.PrincipalSystemConnectionType.Mobile:
                    return null;
                case Domain.PrincipalSystemConnectionType.None:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
