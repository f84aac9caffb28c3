/*
 * Reports the machine's processor count and memory in megabytes alongside a process's thread count
 * and working sets; every value is nullable, so a figure that was not gathered stays null.
 */
namespace Valvirel.Desktop.PublicDto
{
    public class MachineAndProcessResourceReport
    {
        public int? MachineProcessorCount { get; set; }
        public int? MachineTotalVisibleMemoryMb { get; set; }
        public int? MachineFreePhysicalMemoryMb { get; set; }
        public int? MachineTotalVirtualMemoryMb { get; set; }
        public int? MachineFreeVirtualMemoryMb { get; set; }
        public int? ProcessThreadCount { get; set; }
        public int? ProcessMemoryWorkingSetMb { get; set; }
        public int? ProcessMemoryPeakWorkingSetMb { get; set; }
        public int? ProcessMemoryPrivateWorkingSetMb { get; set; }
    }
}
