/*
 * A ProcessInfo that also carries a list of window titles.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public class ProcessInfoWindowTitles : ProcessInfo
    {
        public static ProcessInfoWindowTitles CreateFromInfo(ProcessInfo info, ImmutableArray<string> windowTitles)
        {
            // Copies every base value from the given info, including the same exit-code delegate,
            // and adds the titles.
            return new ProcessInfoWindowTitles(info.Id, info.ProcessName, info.MainWindowTitle, info.StartTime, info.GetExitCodeSafe, info.IsCurrentUserProcess, windowTitles);
        }

        /// <summary>
        /// The constructor is private, so instances can only be made through CreateFromInfo, from
        /// an existing ProcessInfo.
        /// </summary>
        private ProcessInfoWindowTitles(
            int id,
            string processName,
            string mainWindowTitle,
            System.DateTime? startTime,
            System.Func<int?> getExitCodeSafe,
            bool isCurrentUserProcess,
            ImmutableArray<string> allWindowTitles
            )
            : base(
                id,
                processName,
                mainWindowTitle,
                startTime,
                getExitCodeSafe,
                isCurrentUserProcess
            )
        {
            AllWindowTitles = allWindowTitles;
        }

        public ImmutableArray<string> AllWindowTitles { get; }
    }
}
