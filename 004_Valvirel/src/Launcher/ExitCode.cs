/*
 * Wraps a nullable process exit code. Named negative values mark launcher outcomes,
 * FromProcessExitCode carries a child process's code, and a null Code (LaunchedCallBack) means
 * there is no code to report.
 */
namespace valviRel.Launcher
{
    public struct ExitCode
    {
        public static ExitCode Success { get; } = new ExitCode(0);
        public static ExitCode FailedInternal { get; } = new ExitCode(-1000);
        public static ExitCode UACDenied { get; } = new ExitCode(-1001);
        public static ExitCode ClosedWindowNoAction => new ExitCode(-1002);
        public static ExitCode LaunchedCallBack { get; } = new ExitCode();
        public static ExitCode FromProcessExitCode(int? exitCode) => new ExitCode(exitCode);
        public static ExitCode FailedMsiExtract { get; } = new ExitCode(-1003);
        
        private ExitCode(int? exitCode)
        {
            Code = exitCode;
        }

        public int? Code { get; }
    }
}
