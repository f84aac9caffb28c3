/*
 * Logging helpers. One turns a name/value pair into a Serilog event property. The other asks the
 * system calls for an out-of-memory report on the current process and returns it as JSON with its
 * context. The report runs through PerformSafe.PerformNoLog with null as the fallback value.
 */
using System;
using System.Collections.Generic;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.ServiceLayer.Logging
{
    static class LogRaiseHelpers {
        
        public static LogEventProperty ToLogEventProperty(this KeyValuePair<string, LogEventPropertyValue> x) {
            return new LogEventProperty(x.Key, x.Value);
        }

        public static (string Payload, string Context)? GetOutOfMemoryReportJsonForLog(this ISystemCalls systemCalls, OutOfMemoryException oom) {
            return PerformSafe.PerformNoLog(() => {
                var report = systemCalls.GetOutOfMemoryReportForCurrentProcess(oom);
                // AsNullable lifts the tuple to its nullable form so it matches the type of the
                // null fallback.
                return (
                    Payload: JSONHelpers.SerializeSimple(report),
                    Context: report.Context
                ).AsNullable();

            }, default((string Payload, string Context)?));
        }

    }
}
