/*
 * Derives a 16-character key from a user id by hashing it with a fixed prefix and keeping the
 * first 16 characters, or returns null when the hash is null or shorter than that.
 */
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem : ISystmOneApiPrincipalSystem
    {
    }

    public static class SystmOneHasher
    {
        public static string GenerateSystmOne16CharHash(string userId)
        {
            var fullHash = PerformSafe.Perform(() => HashingHelpers.HashString($"valviRel-Chain-{userId}"), "Generate SystmOne hash from UserId", LogEventLevel.Error);
            
            // Checking the length first keeps Substring from throwing on a short hash.
            if (fullHash == null || fullHash.Length < 16)
                return null;

            return fullHash.Substring(0, 16);
        }
    }
}
