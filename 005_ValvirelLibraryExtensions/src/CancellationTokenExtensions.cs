/*
 * Cancels a CancellationTokenSource, then disposes it, either directly or by handing each step to
 * PerformSafe.Action with a message naming the calling member.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Serilog.Events;

namespace Valvirel.Library.Extensions;


public static class CancellationTokenExtensions
{
    public static void CancelAndDispose(this CancellationTokenSource source)
    {
        // Cancel must come first, because cancelling an already disposed source throws
        // ObjectDisposedException.
        source.Cancel();
        source.Dispose();
    }
 
    
    public static void CancelAndDisposeSafe(this CancellationTokenSource source, [CallerMemberName] string caller = null)
    {
        PerformSafe.Action(source.Cancel, "CancellationTokenSource: Cancel failed: " + caller, LogEventLevel.Error);
        PerformSafe.Action(source.Dispose, "CancellationTokenSource: Dispose failed: " + caller, LogEventLevel.Error);
    }
    
}
