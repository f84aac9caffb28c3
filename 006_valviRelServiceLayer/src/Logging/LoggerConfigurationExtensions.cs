/*
 * Lets callers route the sinks set up in a callback through a wrapper sink they supply.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using System;

namespace valviRel.ServiceLayer.Logging
{
    public static class LoggerConfigurationExtensions
    {
        /// <summary>
        /// Passing LevelAlias.Minimum and a null level switch means the wrapper itself filters out
        /// no events by level.
        /// </summary>
        public static LoggerConfiguration WrapSink(this LoggerSinkConfiguration lsc, Func<ILogEventSink, ILogEventSink> wrapSink, Action<LoggerSinkConfiguration> writeTo)
            => LoggerSinkConfiguration.Wrap(lsc, wrapSink, writeTo, LevelAlias.Minimum, null);
    }
}
