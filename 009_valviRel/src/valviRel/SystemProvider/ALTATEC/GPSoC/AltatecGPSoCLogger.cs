/*
 * Logs ALTATEC GPSoC API calls through the single-raise base logger, with its name and level fixed
 * in the constructor. The base is given the number of ALTATEC instances found on the local
 * machine. Pipe client traffic is logged at Verbose level.
 */
using System.Diagnostics.CodeAnalysis;
using valviRel.Domain;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Events;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    public class AltatecGPSoCLogger : PrincipalSystemSingleRaiseLogger, IAltatecGPSoCLogger
    {
        private readonly AltatecDetectionHelper _helper;

        public AltatecGPSoCLogger(ISystemCalls systemCalls, IReadAppSettings appSettings) 
            : base(appSettings, "ALTATEC GPSoC Call V4", LogEventLevel.Information)
        {
            _helper = new AltatecDetectionHelper(systemCalls);
        }

        public void LogPipeClient(string context, string payload)
        {
            // The doubled braces leave a literal {payload} placeholder in the template after
            // interpolation, so Serilog binds payload as a named property while context becomes
            // part of the message text.
            Log.Verbose($"{context}\r\n{{payload}}", payload);
        }

        /// <summary>
        /// The instance count comes from ALTATEC detection on the local machine via the system calls.
        /// </summary>
        protected override int _GetPrincipalSystemInstanceCount() => _helper.GetAltatecInstanceCount();
    }
}
