/*
 * Enumerates log levels in rising severity from Trace at zero, with None last.
 */
namespace Valvirel.Desktop.PublicDto
{
    public enum DesktopLogLevel
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error,
        Critical,
        None,
    }
}
