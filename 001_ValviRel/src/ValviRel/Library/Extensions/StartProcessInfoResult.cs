/*
 * Holds a process together with how its start ended. StartSuccess is true only when the start type
 * equals Success.
 */
namespace Valvirel.Library.Extensions
{
    public class StartProcessInfoResult
    {
        public StartProcessInfoResult(ProcessInfo process, StartProcessType startType)
        {
            Process = process;
            StartType = startType;
        }

        public ProcessInfo Process { get; }
        public StartProcessType StartType { get; }
        public bool StartSuccess => StartType.StartSuccess();
    }
}
