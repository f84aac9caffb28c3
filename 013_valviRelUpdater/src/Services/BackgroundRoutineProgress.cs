/*
 * Immutable progress report that carries either a system-state snapshot or the outcome of a
 * version action, never both. The constructor is private, so only the two factories can build one.
 * FromSystemState leaves the action fields null or false, and FromVersionAction leaves SystemState
 * null, so a consumer can tell the kind of report by which of them is non-null.
 */
namespace valviRel.Updater.Services
{
    public class BackgroundRoutineProgress
    {
        public static BackgroundRoutineProgress FromSystemState(SystemStateData systemState)
        {
            return new BackgroundRoutineProgress(
                null,
                null,
                false,
                systemState,
                null);
        }

        public static BackgroundRoutineProgress FromVersionAction(
            VersionStateAction versionAction,
            string actionError,
            bool didPerformAction,
            double? downloadProgress = null)
        {
            // The non-nullable action is wrapped into the nullable property, so VersionAction is
            // always set on this path.
            return new BackgroundRoutineProgress(
                versionAction,
                actionError,
                didPerformAction,
                null,
                downloadProgress);
        }

        private BackgroundRoutineProgress(
            VersionStateAction? versionAction,
            string actionError,
            bool didPerformVersionAction,
            SystemStateData systemState,
            double? downloadProgress)
        {
            VersionAction = versionAction;
            ActionError = actionError;
            DidPerformVersionAction = didPerformVersionAction;
            SystemState = systemState;
            DownloadProgress = downloadProgress;
        }

        /// <summary>
        /// Null exactly when the report came from FromSystemState.
        /// </summary>
        public VersionStateAction? VersionAction { get; }
        public string ActionError { get; }
        public bool DidPerformVersionAction { get; }
        public SystemStateData SystemState { get; }
        public double? DownloadProgress { get; }
    }
}
