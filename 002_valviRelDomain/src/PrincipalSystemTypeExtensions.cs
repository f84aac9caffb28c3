using valviRel.Shared.DTO;
using Serilog;

namespace valviRel.Domain
{
    public static class PrincipalSystemTypeExtensions
    {
        /// <summary>
        /// Only Altatec, SystmOne and Vision have a DTO value; Unknown, Server and other values log an
        /// error and return null, so callers must handle null.
        /// </summary>
        public static valviRel.Shared.DTO.PrincipalSystemType? ToDto(this Domain.PrincipalSystemType type)
        {
            switch (type)
            {
                case Domain.PrincipalSystemType.Altatec:
                    return valviRel.Shared.DTO.PrincipalSystemType.Altatec;
                case Domain.PrincipalSystemType.SystmOne:
                    return valviRel.Shared.DTO.PrincipalSystemType.SystmOne;
                case Domain.PrincipalSystemType.Vision:
                    return valviRel.Shared.DTO.PrincipalSystemType.Vision;
                case Domain.PrincipalSystemType.Unknown:
                case Domain.PrincipalSystemType.Server:
                default:
                    Log.Error("Unexpected PrincipalSystemType {type}", type);
                    return null;
            }
        }
    }
}
