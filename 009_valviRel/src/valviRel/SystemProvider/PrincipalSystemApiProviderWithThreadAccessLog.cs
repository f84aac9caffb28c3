/*
 * Hands back the wrapped provider unchanged. When Serilog's Verbose level is enabled and the
 * calling thread is an STA thread, it first logs the current call stack.
 */
using System.Diagnostics;
using System.Threading;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using Serilog;

namespace valviRel.SystemProvider
{
    public class PrincipalSystemApiProviderWithThreadAccessLog
    {
        private readonly IPrincipalSystemApiProvider _provider;

        public PrincipalSystemApiProviderWithThreadAccessLog(IPrincipalSystemApiProvider provider)
        {
            _provider = provider;
        }

        public IPrincipalSystemApiProvider GetProviderWithDispatcherLog()
        {
            // The level check comes first so the apartment lookup and the stack trace are only
            // built when verbose output would be written.
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Verbose))
            {
                var isThreadSTA = PerformSafe.PerformNoLogStruct(Thread.CurrentThread.GetApartmentState) == ApartmentState.STA;

                if (isThreadSTA)
                {
                    Log.Verbose("Access From Dispatcher: {callStack}", new StackTrace().ToString());
                }
            }

            // The same provider is returned whether or not anything was logged.
            return _provider;
        }
    }
}
