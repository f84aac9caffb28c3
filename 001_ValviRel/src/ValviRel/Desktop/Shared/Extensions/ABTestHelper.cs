using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.Desktop.Shared.Extensions
{
    public static class ABTestHelper
    {
        /// <summary>
        ///     Splits users into two A/B test groups by their user id.
        ///     Odd numbered UserIds are treated as group B, and even numbered UserIds are treated
        ///     as group A.
        /// </summary>
        public static T GetABTestResultOnUserIdentity<T>(T groupAResult, T groupBResult, UserIdentity userIdentity)
        {
            var userIdentityStr = userIdentity?.Id;
            // -2 marks a failed parse. Null or non-numeric ids are logged but still fall through
            // to a group.
            var parsedUserIdentity = userIdentityStr.TryParseInt(-2);
            if (userIdentityStr == null || parsedUserIdentity == -2)
            {
                var reason = userIdentityStr == null ? "userId to be null" : "TryParseInt to fail on userId";
                Log.Error($"Do not expect {reason} for GetABTestResultOnUserIdentity");
            }

            // A failed parse gives -2, which is even, so those users land in group A. An odd
            // negative id leaves remainder -1, still group B: 7 gives B, 10 gives A.
            if (parsedUserIdentity % 2 != 0)
                return groupBResult;

            return groupAResult;
        }
    }
}
