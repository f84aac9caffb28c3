/*
 * Checks whether the system short date format is "dd/MM/yyyy" and can set it to that pattern. Both
 * calls go through the passed ISystemCalls and share one format string.
 */
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
    public static class AltatecDateTimeExtensions
    {
        private static string _altatecShortDateFormat = "dd/MM/yyyy";

        public static bool IsCorrectAltatecFormat(ISystemCalls systemCalls) =>
            systemCalls.GetShortDateFormat() == _altatecShortDateFormat;

        /// <summary>
        /// Returns false when PerformSafe.PerformWithDefault falls back to its default, logging the
        /// message at Error level.
        /// </summary>
        public static bool TryUpdateShortDateToAltatecFormat(ISystemCalls systemCalls) =>
            PerformSafe.PerformWithDefault(
                () => systemCalls.SetShortDateFormat(_altatecShortDateFormat),
                false,
                "Could not update short date format",
                LogEventLevel.Error);
    }
}
