/*
 * Maps a process start outcome to a success flag, where only StartProcessType.Success counts.
 */
namespace Valvirel.Library.Extensions
{
    public static class InstallResultTypeExtensions
    {
        public static bool StartSuccess(this StartProcessType type)
        {
            return type == StartProcessType.Success;
        }
    }
}
